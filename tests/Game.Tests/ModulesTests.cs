using UnityEngine;
using Xunit;
using static GameRun;

public class ModulesTests
{
    const string Hud = "/UI/ArenaUI";
    const string Picker = "/UI/ArenaUI/Recon/Screen/Modules/";

    // Logged in and entered in a colour: the tank is in recon at its base.
    static GameRun Entered(int arena = 10, string colour = "Red")
    {
        GameRun game = new GameRun();
        game.LogIn("alice");
        game.Do("wait 1\n" + EnterCommands(arena, colour));
        return game;
    }

    static string EnterCommands(int arena, string colour) =>
        $"click /UI/Lobbies/Lobby/Arenas\nclick /UI/Lobbies/ArenaSelect/Arenas/Arena{arena}\nwait 0.3\nclick /UI/Lobbies/ArenaSelect/Colors/{colour}\nwait 2";

    // The tank put down at (x, z) on the ground, as the tests of the arena place it.
    static void PlaceTank(GameRun game, float x, float z)
    {
        NetworkManager.Singleton.playerController.tankProps.rigidBody.position = new Vector3(x, 0.5f, z);
        game.Do("wait 0.5");
    }

    static int Battery(GameRun game) =>
        int.Parse(System.Text.RegularExpressions.Regex.Match(game.Show(Hud + "/Battery/Value"), "\"([0-9]+)\"").Groups[1].Value);

    [Fact]
    public void ModulesAddedInReconAreListedAndTheirKeysSwitchThem()
    {
        using var game = Entered();
        // Loadout 3 (a cloak, no shields) and a double click on Decoy Smoke, whose click shows its description.
        game.Do("click " + Hud + "/Loadouts/Standard/Loadout2\ndclick " + Picker + "Decoy Smoke");
        Assert.Contains("Decoy Smoke \"Decoy Smoke: 1 slot, key 8. Trails smoke.\"\n", game.Show(Hud + "/Descriptions"));
        game.Do("key Escape\nwait 1");
        Assert.Contains("Modules \"Pack Multiplier\\nCloak\\nPackI Laser\\nThrusters Pack\\nAir Boost\\nDecoy Smoke\"", game.Show(Hud + "/Inventory"));

        game.Do("key Alpha2\nkey Alpha8\nkey Alpha4\nkey Alpha5\nkey Z\nwait 0.2");
        Assert.Contains("Label \"MANUAL TARGET\"", game.Show(Hud + "/AutoTarget"));
        game.Do("key L\nwait 0.2");
        Assert.Contains("Turret [image RGBA(1.000, 1.000, 1.000, 0.200)]", game.Show(Hud + "/TankIcon"));
        Assert.Contains("DecoySmoke \"DECOY SMOKE\" [image RGBA(0.000, 1.000, 0.000, 1.000)]", game.Show(Hud + "/Modules"));
        Assert.Contains("NightVision [volume on]", game.Show("/PostProcessing"));
        Assert.Contains("Label \"AUTO TARGET\"", game.Show(Hud + "/AutoTarget"));
        string chat = game.Show(Hud + "/Bottom/Chat/Content");
        Assert.Contains(">> Module cloak user enabled", chat);
        Assert.Contains(">> Module decoy smoke user enabled", chat);
        Assert.Contains(">> Module pack multiplier user disabled", chat);
    }

    [Fact]
    public void ThePhantomsStealthLancerDopplerAndTheMagnifier()
    {
        using var game = Entered();
        game.Do("click " + Hud + "/Recon/Screen/Tanks/Phantom\nwait 0.3\ndclick " + Picker + "Doppler Radar\nwait 0.5\ndclick " + Picker + "Magnifier\nkey Escape\nwait 1");
        Assert.Contains("Text \"STEALTH\" [color RGBA(0.000, 1.000, 0.000, 1.000)]", game.Show(Hud + "/Modules/Stealth"));
        Assert.Contains("DopplerRadar \"DOPPLER\" [color RGBA(0.000, 1.000, 0.000, 1.000)]", game.Show(Hud + "/Radar"));
        Assert.Contains("Consumables \"Magnifier x1.0\\n\"", game.Show(Hud + "/Inventory"));

        game.Do("key Alpha1\nkey K\nhold KeypadPlus 1");
        Assert.Contains("Text \"STEALTH\" [color RGBA(0.500, 0.500, 0.500, 1.000)]", game.Show(Hud + "/Modules/Stealth"));
        Assert.Matches("Consumables \"Magnifier x[2-9]\\.[0-9]\\\\n\"", game.Show(Hud + "/Inventory"));
        Assert.Contains(">> Module lancer user disabled", game.Show(Hud + "/Bottom/Chat/Content"));
    }

    [Fact]
    public void TheCloakIsRefusedWhileTheShieldsHoldChargeAndTheDoublerDoublesThem()
    {
        using var game = Entered();
        // Loadout 1 with the pack multiplier has Shields and leaves three slots: the Cloak takes two.
        game.Do("dclick " + Picker + "Cloak\nwait 0.5\nkey Escape\nwait 2\nkey Alpha2\nwait 0.2");
        Assert.Contains(">> Module error: cloak may not be enabled while shields are present. Remove or disable shields first.", game.Show(Hud + "/Bottom/Chat/Content"));
        Assert.Contains("Turret [image RGBA(1.000, 0.500, 0.000, 1.000)]", game.Show(Hud + "/TankIcon"));
        Assert.Contains("AllocUpper \"50\"", game.Show(Hud + "/Shields"));

        game.Do("wait 1\nkey R\nwait 0.5\nclick " + Hud + "/Loadouts/Standard/Loadout0\ndclick " + Picker + "Shields Doubler\nkey Escape\nwait 1");
        Assert.Contains("AllocUpper \"100\"", game.Show(Hud + "/Shields"));
    }

    [Fact]
    public void ARemovedAirBoostGivesBackItsTwoSlots()
    {
        using var game = Entered();
        // On a Mammoth (10 slots): Thrusters Pack and Air Boost, then the pack removed (the boost goes with it).
        game.Do("click " + Hud + "/Recon/Screen/Tanks/Mammoth\nwait 0.3\ndclick " + Picker + "Thrusters Pack\nwait 0.5\ndclick " + Picker
            + "Air Boost\nwait 0.5\nrdclick " + Picker + "Thrusters Pack\nwait 0.5\ndclick " + Picker + "Station Capture");
        for (int i = 0; i < 4; i++)
            game.Do("wait 0.5\ndclick " + Picker + "Extra Battery");
        game.Do("key Escape\nwait 0.5");
        Assert.Contains("Modules \"Station Capture\\nExtra Battery\\nExtra Battery\\nExtra Battery\\nExtra Battery\"", game.Show(Hud + "/Inventory"));
    }

    [Fact]
    public void ImpulseWarsPinkPadsHotSwapKeysChangeTheLoadout()
    {
        using var game = Entered(30);
        game.Do("key Escape\nwait 1");
        PlaceTank(game, -60f, -36f);
        game.Do("wait 1.5");
        Assert.Contains("HotSwapImpulse \"1 2 3: Impulse loadouts\"\n", game.Show(Hud + "/OnRecon"));
        game.Do("key Alpha2\nwait 0.5");
        Assert.Contains("Modules \"Scorpion Missile\\nTurbo Boost\"", game.Show(Hud + "/Inventory"));
    }

    [Fact]
    public void TheOtherPlayerSeesCloakAndStealth()
    {
        using var game = Entered();
        game.Do("click " + Hud + "/Recon/Screen/Tanks/Phantom\nwait 0.3\nkey Escape\nwait 0.5");
        using var bob = new OtherPlayer(game.port);
        bob.Do(LogInCommands("bob") + "\nwait 1\n" + EnterCommands(10, "Green") + "\nkey Escape\nwait 1\nkey KeypadMinus\nwait 0.3\nkey KeypadMinus");
        // The Phantom starts cloaked and stealthed: its hull is hidden and bob's radar has no dot for it.
        game.WaitUntil(() => bob.Show(game, "/NetworkManager/PlayerPool").Contains("Hull [hidden]"), 30f);
        Assert.DoesNotContain("tankObjects(Clone) [image", bob.Show(game, Hud + "/Radar/Pools/tankObjects"));
        game.Do("key Alpha1\nkey Alpha2\nwait 0.5");
        game.WaitUntil(() => !bob.Show(game, "/NetworkManager/PlayerPool").Contains("Hull [hidden]"));
        game.WaitUntil(() => bob.Show(game, Hud + "/Radar/Pools/tankObjects").Contains("tankObjects(Clone) [image"));
    }

    [Fact]
    public void TheBatteryDrainsWithTheCloakFillsAtHomeAndDrainsAtTheEnemy()
    {
        using var game = Entered();
        game.Do("click " + Hud + "/Loadouts/Standard/Loadout2\nkey Escape\nwait 1");
        // At its base: base 5, drones 3.3, station 4.4 a second.
        Assert.Contains("FeedPositive [slider 12.7", game.Show(Hud + "/Battery"));
        // 25.5 units off, clear of the drones' 14 and the station's 24: the base's 5 only; 23.3 units off between two
        // drones: the base and the station.
        PlaceTank(game, -34.5f, -60f);
        Assert.Contains("FeedPositive [slider 5]", game.Show(Hud + "/Battery"));
        PlaceTank(game, -38.1f, -52f);
        Assert.Contains("FeedPositive [slider 9.4]", game.Show(Hud + "/Battery"));

        // Out of every feed, the cloak costs 4.167 a second more.
        PlaceTank(game, -20f, -60f);
        int start = Battery(game);
        game.Do("wait 2");
        int idle = start - Battery(game);
        start = Battery(game);
        game.Do("key Alpha2\nwait 2");
        Assert.InRange(start - Battery(game) - idle, 7, 10);

        // At the Green base: its base 5, drones 1.1 and station 2.2 drain.
        PlaceTank(game, -60f, 57f);
        string battery = game.Show(Hud + "/Battery");
        Assert.Contains("FeedPositive [slider 0]", battery);
        Assert.Contains("FeedNegative [slider 8.3", battery);
    }

    [Fact]
    public void TheGameTipsShowOnEntryStepAndTheirToggleSavesTheOption()
    {
        using var game = Entered();
        string tips = game.Show(Hud + "/GameTips");
        Assert.DoesNotContain("(inactive)", tips);
        string title = game.Show(Hud + "/GameTips/Box/Title");
        game.Do("click " + Hud + "/GameTips/Box/Next");
        Assert.NotEqual(title, game.Show(Hud + "/GameTips/Box/Title"));
        game.Do("click " + Hud + "/GameTips/Box/Previous");
        Assert.Equal(title, game.Show(Hud + "/GameTips/Box/Title"));

        // The toggle saves the option, the options panel never opened; Escape hides the tips, and the next entry
        // shows none.
        game.Do("click " + Hud + "/GameTips/Box/Show\nkey Escape\nwait 0.5");
        Assert.Contains("\"GameTips\":false", System.IO.File.ReadAllText(System.IO.Path.Combine(Application.persistentDataPath, "settings.json")));
        Assert.Contains("Box (inactive)", game.Show(Hud + "/GameTips"));
        game.Do("key LeftAlt+Q\nwait 7\nclick /UI/Lobbies/ArenaSelect/Colors/Red\nwait 2");
        Assert.Contains("Box (inactive)", game.Show(Hud + "/GameTips"));
    }
}
