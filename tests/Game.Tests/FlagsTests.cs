/*
 * Drives a real client and the in-process server through flag play in arena 10. A helper readies
 * alice as a flag holder, another brings bob in on a second connection, and Put moves alice's tank
 * so the flag logic sees her at a base. Where the outcome arrives asynchronously, each test waits
 * on client state, server state or the scene dump from Show rather than on fixed delays. Every
 * GameRun and OtherPlayer is disposed through using.
 */
extern alias server;
using UnityEngine;
using Xunit;
using static GameRun;

public class FlagsTests
{
    const string Hud = "/UI/ArenaUI";
    const string Chat = Hud + "/Bottom/Chat/Content";
    const string Bases = "/ArenaPool/Arch/Bases";
    /// <summary>
    /// What the Green base's flag shows while it sits at its home spot; the tests look for it, or
    /// for its absence, to tell whether that flag has left.
    /// </summary>
    const string GreenAtHome = "Flag [at (-60.00, 0.10, 60.00)]";

    /// <summary>
    /// Script of UI steps from the lobby to the given arena in the given colour, with waits between
    /// screens before the next click.
    /// </summary>
    static string Enter(int arena, string colour) =>
        $"click /UI/Lobbies/Lobby/Arenas\nclick /UI/Lobbies/ArenaSelect/Arenas/Arena{arena}\nwait 0.3\nclick /UI/Lobbies/ArenaSelect/Colors/{colour}\nwait 2";

    static Controller Alice => NetworkManager.Singleton.playerController;

    // alice (Red) in arena 10 out of recon with the flag holder module switched on, once the server knows it.
    static void FlagHolder(GameRun game)
    {
        game.LogIn("alice");
        // Commands are sent only once the server lists alice online, so the lobby is up before the
        // script clicks into it.
        game.WaitUntil(() => game.server.Online("alice") != null);
        game.Do("wait 1\n" + Enter(10, "Red"));
        // The module button exists only after recon has loaded, so the dclick below depends on
        // this wait.
        game.WaitUntil(() => game.Show(Hud + "/Recon/Screen/Modules/Flag Holder").Contains("Flag Holder [button] \"Flag Holder\"\n"));
        // Alpha3 is the key these tests press to switch the flag holder module; the third test
        // presses it again to switch it off.
        game.Do("dclick " + Hud + "/Recon/Screen/Modules/Flag Holder\nwait 0.5\nkey Escape\nwait 1\nkey Alpha3");
        // alice is the only player in arena 10 at this point, so she is players[0].
        server::ArenaPlayer alice = game.server.arenas[10].players[0];
        // Both the player's flag and its inventory flag must be set on the server before a test
        // moves the tank.
        game.WaitUntil(() => alice.flagHolder && alice.inventory != null && alice.inventory.flagHolder);
    }

    // bob (another host) enters arena 10 as Green and leaves recon.
    static OtherPlayer Bob(GameRun game)
    {
        // bob runs as a separate client against the same server port.
        OtherPlayer bob = new OtherPlayer(game.port);
        bob.Do(LogInCommands("bob") + "\nwait 1\n" + Enter(10, "Green") + "\nkey Escape\nwait 1");
        // The join line in alice's chat, awaited for up to 40 seconds, shows the server has put
        // bob in the arena before the caller goes on.
        game.WaitUntil(() => game.Show(Chat).Contains("bob has joined the arena"), 40f);
        return bob;
    }

    // alice's tank put down at (x, z), as if driven there.
    static void Put(float x, float z) => Alice.tankProps.rigidBody.position = new Vector3(x, 0.6f, z);

    [Fact]
    public void AFlagHolderAtTheEnemyFlagPicksItUpAndBringsItHomeToCaptureIt()
    {
        using var game = new GameRun();
        FlagHolder(game);
        using var bob = Bob(game);

        // (-60, 53) is seven units short of the Green flag's home at (-60, 60), close enough for
        // the pickup awaited next.
        Put(-60f, 53f);
        // Holding id 2 is the value this test reads as carrying the flag taken at that base.
        game.WaitUntil(() => Alice.holdingFlagColorId == 2);
        Assert.Contains("FlagHolder \"FLAG HOLDER\" [image RGBA(0.250, 1.000, 0.250, 1.000)]", game.Show(Hud + "/Modules"));
        // bob's client must also see the flag off its base, so the pickup reached other players.
        game.WaitUntil(() => !bob.Show(game, Bases + "/Green").Contains(GreenAtHome));

        // Home: the capture, bob's team (bob) explodes on alice's screen and respawns, the flag goes back.
        Put(-60f, -56f);
        // (-60, -56) is where these tests bring a flag home; the bounty line in chat marks that
        // the capture was scored.
        game.WaitUntil(() => game.Show(Chat).Contains("Flag capture bounty split received 2700"));
        Assert.Contains("\"alice has captured Green Flag\"", game.Show(Chat));
        game.WaitUntil(() => game.Show("/ExplosionPool/TankExplosion").Contains("TankExplosion(Clone)\n"));
        // Right after the capture the Green flag is home again and alice holds nothing.
        Assert.Contains(GreenAtHome, game.Show(Bases + "/Green"));
        Assert.Equal(0, Alice.holdingFlagColorId);
        Assert.Contains("\"alice has captured Green Flag\"", bob.Show(game, Chat));
        bob.Do("key F5");
        // F5 shows the stats panel; bob's one death comes from the capture's explosion.
        game.WaitUntil(() => bob.Show(game, Hud + "/Stats").Contains("Deaths\t1\\n"));
        Assert.Contains(GreenAtHome, bob.Show(game, Bases + "/Green"));
        game.Do("key F5");
        // alice has one kill and no deaths, so the kill from the capture is counted to her.
        Assert.Contains("Text \"Kills\t\t1\\nDeaths\t0\\n", game.Show(Hud + "/Stats"));
    }

    [Fact]
    public void TheGoldenFlagComesOutAndItsCaptureEndsIt()
    {
        using var game = new GameRun();
        // With goldenSeconds at 3, set before login, the golden flag event begins within the
        // test's waits.
        game.server.goldenSeconds = 3;
        FlagHolder(game);
        game.WaitUntil(() => game.Show(Chat).Contains("A golden flag event has begun!"));
        // The active gold flag shows no (inactive) marker.
        Assert.DoesNotContain("(inactive)", game.Show(Bases + "/Gold/Flag"));

        // (0, -6) is six units from the gold flag's spot at the origin.
        Put(0f, -6f);
        // Holding id 5 is the value this test reads as carrying the gold flag.
        game.WaitUntil(() => Alice.holdingFlagColorId == 5);
        Put(-60f, -56f);
        game.WaitUntil(() => game.Show(Chat).Contains("Flag capture bounty split received 13500"));
        Assert.Contains("\"alice has captured Gold Flag\"", game.Show(Chat));
        // After the capture the gold flag is back at the origin but inactive, and the pool's
        // switch for arena 10 is off, so the event has ended.
        Assert.Contains("Flag [at (0.00, 0.10, 0.00)] (inactive)", game.Show(Bases + "/Gold"));
        Assert.False(ArenaPool.Singleton.goldenFlagIsOn[10]);
    }

    [Fact]
    public void ACarriedFlagIsCarriedInTheEntrySnapshotAndGoesHomeWhenTheHolderIsSwitchedOff()
    {
        using var game = new GameRun();
        FlagHolder(game);
        // alice takes the Green flag and moves to (-60, 0), away from both bases, before bob
        // enters, so what bob sees comes from the state sent to him on entry.
        Put(-60f, 53f);
        game.WaitUntil(() => Alice.holdingFlagColorId == 2);
        Put(-60f, 0f);
        using var bob = Bob(game);
        game.WaitUntil(() => !bob.Show(game, Bases + "/Green").Contains(GreenAtHome));

        // Pressing Alpha3 again switches the flag holder module off while the flag is carried.
        game.Do("key Alpha3");
        game.WaitUntil(() => Alice.holdingFlagColorId == 0);
        Assert.Contains(GreenAtHome, game.Show(Bases + "/Green"));
        game.WaitUntil(() => bob.Show(game, Bases + "/Green").Contains(GreenAtHome));
        // No capture line appears, so switching the holder off returns the flag without scoring.
        Assert.DoesNotContain("captured", game.Show(Chat));
    }

    [Fact]
    public void TheDistancesPassSkipsTheFifthFlagAndDronesOfAnArenaWithFourBases()
    {
        using var game = new GameRun();
        // Impulse Wars' Angles laid out with four bases: no gold base, flag or drones.
        Object.Destroy(ArenaPool.Singleton.transform.Find("Angles/Bases/Gold").gameObject);
        game.LogIn("alice");
        game.WaitUntil(() => game.server.Online("alice") != null);
        game.Do("wait 1\n" + Enter(30, "Red") + "\nkey Escape\nwait 1");
        // Only four flags are collected and nothing threw, so the distances pass does not look for
        // a fifth.
        Assert.Equal(4, Distances.Singleton.flagObjects.Count);
        Assert.Equal("", game.exceptions.ToString());
    }

    [Fact]
    public void AStaffEventChangesTheMissilesOfItsArenaOnlyAndReachesAPlayerWhoLogsInLater()
    {
        using var game = new GameRun();
        game.LogIn("alice");
        game.WaitUntil(() => game.server.Online("alice") != null);
        // A lobbyRank of -3 lets alice use the staff #event command; the refusals test shows that
        // 5 does not.
        game.server.accounts["alice"].lobbyRank = -3;
        // The command's second argument, 10, names the target arena, so alice in arena 11 should
        // be unaffected.
        game.Do("wait 1\n" + Enter(11, "Red") + "\nkey Escape\nwait 1\nkey Slash\ntype " + Hud + "/Bottom/Chat/Input #event 1 10 1 1 1.5 2\nkey Return");
        game.WaitUntil(() => game.Show(Chat).Contains("Command[#event 1 10 1 1 1.5 2] >> successful"));
        // alice's Impulse keeps 40 and 8000.
        Assert.Contains("[shot speed 40, force 8000]", game.Show("/Prefabs/Impulse"));

        using var bob = new OtherPlayer(game.port);
        bob.Do(LogInCommands("bob") + "\nwait 1\n" + Enter(10, "Green") + "\nkey Escape\nwait 1");
        // bob logs in after the command and enters arena 10; 60 and 16000 equal 40 × 1.5 and 8000
        // × 2, the command's last two arguments, and the 40 second limit covers his login.
        game.WaitUntil(() => bob.Show(game, "/Prefabs/Impulse").Contains("[shot speed 60, force 16000]"), 40f);
        // Phoenix, also in arena 10, keeps 35 and 4000.
        Assert.Contains("[shot speed 35, force 4000]", bob.Show(game, "/Prefabs/Phoenix"));
    }
}
