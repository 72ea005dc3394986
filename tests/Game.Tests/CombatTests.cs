extern alias server;
using UnityEngine;
using Xunit;
using static GameRun;

public class CombatTests
{
    const string Hud = "/UI/ArenaUI";

    static string Enter(int arena, string colour) =>
        $"click /UI/Lobbies/Lobby/Arenas\nclick /UI/Lobbies/ArenaSelect/Arenas/Arena{arena}\nwait 0.3\nclick /UI/Lobbies/ArenaSelect/Colors/{colour}\nwait 2";

    // alice (this process) and bob (another host) in one arena, out of recon; alice stands 40 units in front of bob's
    // turret, out of the drones' reach, facing him. bob first picks a standard loadout in recon when one is given.
    internal static OtherPlayer Facing(GameRun game, int arena, string aliceColour, string bobColour, int bobLoadout = -1)
    {
        game.LogIn("alice");
        game.WaitUntil(() => game.server.Online("alice") != null);
        game.Do("wait 1\n" + Enter(arena, aliceColour) + "\nkey Escape\nwait 1");
        OtherPlayer bob = new OtherPlayer(game.port);
        bob.Do(LogInCommands("bob") + "\nwait 1\n" + Enter(arena, bobColour)
            + (bobLoadout < 0 ? "" : $"\nclick {Hud}/Loadouts/Standard/Loadout{bobLoadout}") + "\nkey Escape\nwait 1");
        game.WaitUntil(() => game.Show(Hud + "/Bottom/Chat/Content").Contains("bob has joined the arena"));
        // bob's tank, landed out of recon, faces the centre from his base.
        Transform bobTank = PlayerPool.Singleton.players[game.server.Online("bob").id].tankObject.transform;
        game.WaitUntil(() => bobTank.position.y < 0.6f && Mathf.Abs(bobTank.forward.x) > 0.5f);
        Rigidbody body = NetworkManager.Singleton.playerController.tankProps.rigidBody;
        body.position = bobTank.position + bobTank.forward * 40f + new Vector3(0f, 0.1f, 0f);
        body.rotation = Quaternion.LookRotation(-bobTank.forward);
        game.Do("wait 1");
        return bob;
    }

    [Fact]
    public void SpaceFiresTheMainWeaponWhichTheOtherPlayerSeesAndTabSwitchesIt()
    {
        using var game = new GameRun();
        using var bob = Facing(game, 10, "Red", "Green");
        WeaponsController weapons = NetworkManager.Singleton.playerController.playerWeapons;
        Assert.Equal(5, weapons.currentLoadedWeaponPoolIndex);
        Assert.Contains("Crosshair5 [image", game.Show(Hud + "/Crosshairs/Crosshair5").Split('\n')[0]);

        game.Do("key Space\nwait 0.1");
        Assert.True(weapons.m_currentCharge[5] < 1f);
        Assert.Contains("PackIIx2(Clone) [at", game.Show("/WeaponPool/PackIIx2"));
        Assert.Contains("PackIIx2(Clone) [at", bob.Show(game, "/WeaponPool/PackIIx2"));

        game.Do("key Tab\nwait 0.1");
        Assert.Contains("Weapons \"  PackII Laser\\n> PackIV Laser\\n\"", game.Show(Hud + "/Inventory"));
        Assert.Contains("(inactive)", game.Show(Hud + "/Crosshairs/Crosshair5"));
        Assert.DoesNotContain("(inactive)", game.Show(Hud + "/Crosshairs/Crosshair7"));
    }

    [Fact]
    public void AHitTakesTheWeaponsDamageFromTheShieldItStrikesThenFromArmourAndTheShotCounterCountsIt()
    {
        using var game = new GameRun();
        using var bob = Facing(game, 10, "Red", "Green");
        HealthController health = NetworkManager.Singleton.playerController.playerHealth;
        game.Do("key Slash\ntype " + Hud + "/Bottom/Chat/Input #counter\nkey Return\nwait 0.5");
        Assert.Equal(50f, health.shields.front);

        // PackII x2: 15 off the front shield (it faces bob), the rear, armour and health untouched.
        bob.Do("key Space");
        game.WaitUntil(() => health.shields.front < 40f);
        Assert.InRange(health.shields.front, 34.5f, 35.5f);
        Assert.Equal(50f, health.shields.back);
        Assert.Equal(300f, health.currentArmorHealthCombined);

        // With the front shield down the next hit goes through to the armour, and the counter shows it.
        health.shields.front = 0f;
        bob.Do("key Space");
        game.WaitUntil(() => health.currentArmorHealthCombined < 300f);
        Assert.InRange(health.currentArmorHealthCombined, 284.9f, 299f);
        game.Do("wait 0.1");
        Assert.Contains("Count \"1\"", game.Show(Hud + "/ShotCounter"));
    }

    [Fact]
    public void AShotOfTheSameColourDoesNothing()
    {
        using var game = new GameRun();
        using var bob = Facing(game, 10, "Red", "Red");
        HealthController health = NetworkManager.Singleton.playerController.playerHealth;

        bob.Do("key Space");
        game.Do("wait 1.5");
        Assert.Equal(0, health.shotCounter);
        Assert.Equal(50f, health.shields.front);
        Assert.Equal(300f, health.currentArmorHealthCombined);
    }

    [Fact]
    public void TheDestroyedTankExplodesForBothTheKillerCollectsItsBountyAndItRespawnsAtItsBaseAndStaysAlive()
    {
        using var game = new GameRun();
        using var bob = Facing(game, 10, "Red", "Green");
        HealthController health = NetworkManager.Singleton.playerController.playerHealth;
        Transform tank = NetworkManager.Singleton.playerController.playerTank.transform;
        // Shields down and little armour left: the next hit goes through to health (shield versus health).
        health.shields.front = 0f;
        health.shields.back = 0f;
        health.currentArmorHealthCombined = 2f;

        bob.Do("hold Space 0.5");
        game.WaitUntil(() => !health.isAlive);
        game.WaitUntil(() => game.Show(Hud + "/Bottom/Chat/Content").Contains("\"alice was destroyed by bob\""));
        game.WaitUntil(() => bob.Show(game, Hud + "/Bottom/Chat/Content").Contains("\"Bounty collected: 2700\""));
        Assert.Contains("TankExplosion(Clone)\n", bob.Show(game, "/ExplosionPool/TankExplosion"));
        Assert.False(NetworkManager.Singleton.playerController.playerTank.activeSelf);
        // bob's score is alice's bounty and half of it is added to his own (the arena's 2700); alice's is back to 2700.
        server::ArenaPlayer bobOnServer = game.server.arenas[10].players.Find(p => p.session.account.name == "bob");
        Assert.Equal(4050u, bobOnServer.bounty);
        bob.Do("key F5");
        Assert.Contains("Text \"Kills\t\t1\\nDeaths\t0\\nScore\t2700\\nBounty\t4050\\n", bob.Show(game, Hud + "/Stats"));

        // Back at the base after 5 s, whole, and still alive 6 s later.
        game.Do("wait 5.5");
        Assert.True(health.isAlive);
        Assert.InRange(Vector3.Distance(tank.position, new Vector3(-60f, 0.49f, -60f)), 0f, 0.5f);
        game.Do("wait 6");
        Assert.True(health.isAlive);
        Assert.Equal(100f, health.currentHealth);
        Assert.Equal(200f, health.currentArmor);
        game.Do("key F5");
        Assert.Contains("Text \"Kills\t\t0\\nDeaths\t1\\n", game.Show(Hud + "/Stats"));
    }
}
