using System.Linq;
using UnityEngine;
using Xunit;

public class BotsTests
{
    const string Hud = "/UI/ArenaUI";

    // alice in the practice arena (90) out of recon at her base, facing the static bot 18 m out on its diagonal.
    static Transform Enter(GameRun game, string colour)
    {
        game.LogIn("alice");
        game.WaitUntil(() => game.server.Online("alice") != null);
        game.Do($"wait 1\nclick /UI/Lobbies/Lobby/Arenas\nclick /UI/Lobbies/ArenaSelect/Arenas/Arena90\nwait 0.3\nclick /UI/Lobbies/ArenaSelect/Colors/{colour}\nwait 2\nkey Escape\nwait 2");
        return ArenaPool.Singleton.ArenaBots();
    }

    [Fact]
    public void TheBotsMoveAShotOneFightsBackAndItsKillPaysItsBountyAndItComesBack()
    {
        using var game = new GameRun();
        Transform bots = Enter(game, "Red");
        // The movers (the first two of each four) go to a new point every 4 s; the others stay.
        Vector3[] before = Enumerable.Range(0, 16).Select(i => bots.GetChild(i).position).ToArray();
        Vector3 stays = before[3];
        game.Do("wait 4.5");
        Assert.Contains(Enumerable.Range(0, 16), i => i % 4 < 2 && Vector3.Distance(before[i], bots.GetChild(i).position) > 1f);
        Assert.True(Vector3.Distance(stays, bots.GetChild(3).position) < 0.01f);

        // One shot (PackII x2, 15) engages Jackal4, which shoots back at alice's front shield.
        EnemyController bot = bots.GetChild(3).GetComponent<EnemyController>();
        HealthController health = NetworkManager.Singleton.playerController.playerHealth;
        game.Do("key Space");
        game.WaitUntil(() => game.Show("/ArenaPool/Maulgrounds/Units/Bots/Jackal4").Contains("[bot hp 305, engaged]"));
        game.WaitUntil(() => health.shields.front < 50f);

        // With 10 HP left on the server the next shot kills it: its explosion, its bounty to the score and half of it
        // to alice's bounty (2700 in this arena), on the server too; it is back, whole, 10 s later.
        game.server.bots[90][3].hp = 10;
        game.Do("wait 0.4\nkey Space");
        game.WaitUntil(() => !bot.gameObject.activeSelf);
        Assert.Contains("TankExplosion(Clone)\n", game.Show("/ExplosionPool/TankExplosion"));
        game.Do("key F5");
        Assert.Contains("Score\t400\\nBounty\t2900\\n<color=#FFC300><size=40>(+1 RezNet Kills)", game.Show(Hud + "/Stats"));
        Assert.Equal(2900u, game.server.arenas[90].players[0].bounty);
        game.WaitUntil(() => bot.gameObject.activeSelf, 30f);
        Assert.Equal(320f, bot.currentHealth);
        Assert.True(Vector3.Distance(stays, bots.GetChild(3).position) < 0.6f);
    }

    [Fact]
    public void ABotEngagedWithAnotherPlayerTurnsOnAliceWhenTheServerNamesHer()
    {
        using var game = new GameRun();
        EnemyController bot = Enter(game, "Red").GetChild(15).GetComponent<EnemyController>();
        // bob, leaving recon at the Grey base, engages Mammoth4 straight ahead of him.
        using var bob = new OtherPlayer(game.port);
        bob.LogIn(game, "bob");
        bob.Do("wait 1\nclick /UI/Lobbies/Lobby/Arenas\nclick /UI/Lobbies/ArenaSelect/Arenas/Arena90\nwait 0.3\nclick /UI/Lobbies/ArenaSelect/Colors/Grey\nwait 2\nkey Escape\nwait 2\nkey Space");
        game.WaitUntil(() => bot.isEngaged && bot.toClientId == game.server.Online("bob").id, 30f);

        // The server hands it to alice: its next update names her, and it fights her.
        game.server.bots[90][15].engagedTo = game.server.Online("alice").id;
        game.WaitUntil(() => BotControllers.Singleton.localEngagedToBotId == 16);
        Assert.Equal(0, bot.toClientId);
    }

    [Fact]
    public void LeavingWhileEngagedWithTheLastBotReleasesIt()
    {
        using var game = new GameRun();
        Transform bots = Enter(game, "Grey");

        // Mammoth4, the last child, stands straight ahead of the Grey base; BotControllers keeps it as 16.
        game.Do("key Space");
        game.WaitUntil(() => BotControllers.Singleton.localEngagedToBotId == 16);
        game.Do("key LeftAlt+Q");
        game.WaitUntil(() => !bots.gameObject.activeInHierarchy, 30f);
        Assert.Equal("", game.exceptions.ToString());
        Assert.False(bots.GetChild(15).GetComponent<EnemyController>().isEngaged);
        Assert.Equal(0, BotControllers.Singleton.localEngagedToBotId);
    }
}
