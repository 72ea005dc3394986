extern alias server;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static GameRun;

public class MinesTests
{
    const string Select = "/UI/Lobbies/ArenaSelect";
    const string Chat = "/UI/ArenaUI/Bottom/Chat/Content";

    static string Enter(int arena, string colour) =>
        $"click /UI/Lobbies/Lobby/Arenas\nclick {Select}/Arenas/Arena{arena}\nwait 0.3\nclick {Select}/Colors/{colour}\nwait 2";

    static int Count(string shown, string text) => Regex.Matches(shown, Regex.Escape(text)).Count;

    // The live mines of a colour in the local MinePool.
    static MineBehavior[] Mines(int colorId) =>
        MinePool.Singleton.GetComponentsInChildren<MineBehavior>().Where(mine => mine.colorId == colorId).ToArray();

    [Fact]
    public void MinesAreSeenByTheOtherPlayerWhoIsHitDrivingOverOneSweptAndSetOff()
    {
        using var game = new GameRun();
        game.LogIn("alice");
        game.Do("wait 1\n" + Enter(10, "Red"));
        // Picked in recon.
        ModulesController modules = NetworkManager.Singleton.playerController.tankModules;
        modules.ClearInventory();
        foreach (string module in new[] { "Proximity Mine", "Deact Mine", "Impulse Mine", "Detno Mine", "Mine Sweeper" })
            modules.AddToInventory(module);
        // Bob lays his mine at his base, takes another in recon, drives off towards the centre, lays it and drives on (a tap
        // first: the throttle's dead zone keeps the next hold after a stop from moving).
        using var bob = new OtherPlayer(game.port);
        bob.Do(LogInCommands("bob") + "\nwait 1\n" + Enter(10, "Green") + "\nkey Escape\nwait 1.5\nkey P\nwait 0.6\nkey R\nwait 0.5\nkey Escape\nwait 1.5"
            + "\nhold UpArrow 4\nwait 2\nkey P\nwait 0.6\nkey UpArrow\nhold UpArrow 2");

        // Alice lays one of each kind at her base; bob sees them in her colour.
        game.Do("key Escape\nwait 1.5\nkey P\nwait 0.6\nkey U\nwait 0.6\nkey I\nwait 0.6\nkey O\nwait 0.5");
        Assert.Equal("Mine Sweeper x1\\n", game.Show("/UI/ArenaUI/Inventory/Consumables").Split('"')[1]);
        game.WaitUntil(() => Mines(2).Length == 2, 30f);
        Assert.Equal(4, Count(bob.Show(game, "/MinePool"), "[Red mine 0]"));

        // Alice drives over bob's second mine: it goes off on her.
        Transform tank = NetworkManager.Singleton.playerController.playerTank.transform;
        Vector3[] bobs = Mines(2).Select(mine => mine.transform.position).OrderBy(at => (at - tank.position).sqrMagnitude).ToArray();
        void DriveTo(Vector3 target, System.Func<bool> done)
        {
            for (int i = 0; i < 400 && !done(); i++)
            {
                Vector3 to = target - tank.position;
                float angle = Vector3.SignedAngle(tank.forward, new Vector3(to.x, 0f, to.z), Vector3.up);
                game.Do(angle > 3f ? "key RightArrow" : angle < -3f ? "key LeftArrow" : "hold UpArrow 0.2");
            }
        }
        HealthController health = NetworkManager.Singleton.playerController.playerHealth;
        float before = health.currentArmorHealthCombined;
        ushort bobId = game.server.Online("bob").id;
        DriveTo(bobs[0], () => health.lastHitByPlayerId == 20000 + bobId);
        Assert.Equal(20000 + bobId, health.lastHitByPlayerId);
        Assert.True(health.currentArmorHealthCombined < before, $"{before} to {health.currentArmorHealthCombined}");
        Assert.Single(Mines(2));

        // Within 40 m of bob's other mine her sweeper takes it, on both screens.
        DriveTo(bobs[1], () => (bobs[1] - tank.position).magnitude < 36f);
        game.Do("wait 1\nkey M\nwait 1");
        Assert.Empty(Mines(2));
        game.WaitUntil(() => !bob.Show(game, "/MinePool").Contains("[Green mine"));
        Assert.Equal("", game.Show("/UI/ArenaUI/Inventory/Consumables").Split('"')[1]);

        // Her detno goes off at her base with her three mines beside it.
        game.Do("key O\nwait 1");
        Assert.Empty(Mines(1));
        game.WaitUntil(() => !bob.Show(game, "/MinePool").Contains("[Red mine"));
        Assert.False(MinesController.Singleton.detnoReady);
    }

    [Fact]
    public void AMineFarOutIsPlacedWhereItLiesForAPlayerWhoEntersAfterItsDrop()
    {
        using var game = new GameRun();
        using var bob = new OtherPlayer(game.port);
        bob.LogIn(game, "bob");
        bob.Do("wait 1\n" + Enter(10, "Green"));
        game.WaitUntil(() => game.server.Online("bob").location == 10);
        // Bob's mine at x 327.67, z -327.67: 3277 tenths each way in the 13 bits of the sync on entry.
        server::ArenaPlayer bobs = game.server.ArenaPlayerOf(game.server.Online("bob").id);
        game.server.MinesOf(bobs.arena).Add(new server::Mine { owner = bobs, type = 0, localId = (ushort)(bobs.colorSlot * 30), position = new short[] { 32767, 0, -32767 } });

        game.LogIn("alice");
        game.Do("wait 1\n" + Enter(10, "Red"));
        game.WaitUntil(() => Mines(2).Length == 1);
        Vector3 at = Mines(2)[0].transform.position;
        Assert.InRange(at.x, 327.6f, 327.8f);
        Assert.InRange(at.z, -327.8f, -327.6f);
    }

    [Fact]
    public void PastThirtyMinesOfATypeTheDropIsRefused()
    {
        using var game = new GameRun();
        game.LogIn("alice");
        game.Do("wait 1\n" + Enter(10, "Red") + "\nkey Escape\nwait 1.5");
        server::ArenaPlayer alice = game.server.ArenaPlayerOf(game.server.Online("alice").id);
        for (ushort id = 0; id < 30; id++)
            game.server.MinesOf(alice.arena).Add(new server::Mine { owner = alice, type = 0, localId = id, position = new short[3] });

        game.Do("key P\nwait 0.5");

        Assert.Contains("Mine limit reached for this mine type", game.Show(Chat));
        Assert.Equal(30, game.server.MinesOf(alice.arena).Count);
        Assert.Contains("Proximity Mine x1", game.Show("/UI/ArenaUI/Inventory/Consumables"));
    }
}
