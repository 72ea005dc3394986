extern alias server;
using System.Linq;
using UnityEngine;
using Xunit;
using static GameRun;

public class CombatTests
{
    const string Hud = "/UI/ArenaUI";

    static string Enter(int arena, string colour) =>
        $"click /UI/Lobbies/Lobby/Arenas\nclick /UI/Lobbies/ArenaSelect/Arenas/Arena{arena}\nwait 0.3\nclick /UI/Lobbies/ArenaSelect/Colors/{colour}\nwait 2";

    // alice (this process) and bob (another host) in one arena, out of recon; alice stands 40 units in front of bob's
    // turret, out of the drones' reach, facing him. In recon alice first picks a standard loadout, bob does what is given.
    internal static OtherPlayer Facing(GameRun game, int arena, string aliceColour, string bobColour, int aliceLoadout = -1, string bobInRecon = "")
    {
        if (game.server.Online("alice") == null)
            game.LogIn("alice");
        game.WaitUntil(() => game.server.Online("alice") != null);
        game.Do($"wait 1\nclick /UI/Lobbies/Lobby/Arenas\nclick /UI/Lobbies/ArenaSelect/Arenas/Arena{arena}");
        game.WaitUntil(() => game.server.Online("alice").location == arena + 10);
        game.Do($"click /UI/Lobbies/ArenaSelect/Colors/{aliceColour}");
        game.WaitUntil(() => game.server.Online("alice").location == arena);
        game.Do("wait 1" + (aliceLoadout < 0 ? "" : $"\nclick {Hud}/Loadouts/Standard/Loadout{aliceLoadout}") + "\nkey Escape\nwait 1");
        OtherPlayer bob = new OtherPlayer(game.port);
        bob.LogIn(game, "bob");
        bob.Do($"wait 1\nclick /UI/Lobbies/Lobby/Arenas\nclick /UI/Lobbies/ArenaSelect/Arenas/Arena{arena}");
        game.WaitUntil(() => game.server.Online("bob").location == arena + 10);
        bob.Do($"click /UI/Lobbies/ArenaSelect/Colors/{bobColour}\nwait 2"
            + (bobInRecon == "" ? "" : "\n" + bobInRecon) + "\nkey Escape\nwait 1");
        game.WaitUntil(() => game.Show(Hud + "/Bottom/Chat/Content").Contains("bob has joined the arena"));
        // bob's tank, landed out of recon, faces the centre from his base.
        Transform bobTank = PlayerPool.Singleton.players[game.server.Online("bob").id].tankObject.transform;
        game.WaitUntil(() => bobTank.position.y < 0.6f && Mathf.Abs(bobTank.forward.x) > 0.5f);
        Rigidbody body = NetworkManager.Singleton.playerController.tankProps.rigidBody;
        body.position = bobTank.position + bobTank.forward * 40f + new Vector3(0f, 0.1f, 0f);
        body.rotation = Quaternion.LookRotation(-bobTank.forward);
        // Until bob's screen has alice there too.
        int heading = (int)System.Math.Round(body.rotation.eulerAngles.y);
        for (int i = 0; i < 20 && !Enumerable.Range(heading + 359, 3).Any(h => bob.Show(game, "/NetworkManager/PlayerPool").Contains($"heading {h % 360}, turret")); i++)
            game.Do("wait 0.5");
        game.Do("wait 0.5");
        return bob;
    }

    // bob fires with these keys until it is done (a shot may leave before his screen has alice where she stands).
    static void Fire(GameRun game, OtherPlayer bob, string keys, System.Func<bool> done)
    {
        for (int shot = 0; shot < 3 && !done(); shot++)
        {
            bob.Do(keys);
            for (int i = 0; i < 50 && !done(); i++)
                game.Do("wait 0.1");
        }
        Assert.True(done(), "not hit");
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
    public void AfterAPackMultiplierToggleTheMainWeaponFiresOnlyWhenTheWeaponItResolvesToIsCharged()
    {
        using var game = new GameRun();
        game.LogIn("alice");
        // A Lite (two missile slots) with the PackII laser, the pack multiplier (on at the start) and an impulse missile.
        game.Do("wait 1\n" + Enter(10, "Red") + "\nclick " + Hud + "/Recon/Screen/Tanks/Lite\nwait 0.3");
        foreach (string module in new[] { "PackII Laser", "Pack Multiplier", "Impulse Missile" })
            game.Do("dclick " + Hud + "/Recon/Screen/Modules/" + module + "\nwait 0.5");
        game.Do("key Escape\nwait 2");
        WeaponsController weapons = NetworkManager.Singleton.playerController.playerWeapons;
        game.Do("key Space");
        float ready = weapons.m_shootRateTimeStamp[5];

        // The multiplier off, the missile (after it the laser is PackII), the multiplier on: Space within PackII x2's
        // 0.35 s fires nothing.
        game.Do("key Alpha5\nkey F\nkey Alpha5\nkey Space");
        Assert.Equal(0, NetworkManager.Singleton.playerController.tankModules.impulseMissiles);
        Assert.Equal(ready, weapons.m_shootRateTimeStamp[5]);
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
        Fire(game, bob, "key Space", () => health.shields.front < 40f);
        Assert.InRange(health.shields.front, 34.5f, 35.5f);
        Assert.Equal(50f, health.shields.back);
        Assert.Equal(300f, health.currentArmorHealthCombined);

        // With the front shield down the next hit goes through to the armour, and the counter shows it.
        health.shields.front = 0f;
        Fire(game, bob, "key Space", () => health.currentArmorHealthCombined < 300f);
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
    public void TheDestroyedTankExplodesForBothTheKillerCollectsItsBountyPastAStepAndItRespawnsAtItsBaseAndStaysAlive()
    {
        using var game = new GameRun();
        using var bob = Facing(game, 10, "Red", "Green");
        HealthController health = NetworkManager.Singleton.playerController.playerHealth;
        Transform tank = NetworkManager.Singleton.playerController.playerTank.transform;
        server::ArenaPlayer aliceOnServer = game.server.arenas[10].players.Find(p => p.session.account.name == "alice");
        server::ArenaPlayer bobOnServer = game.server.arenas[10].players.Find(p => p.session.account.name == "bob");
        aliceOnServer.bounty = 20000;
        // Shields down and little armour left: the next hit goes through to health (shield versus health).
        health.shields.front = 0f;
        health.shields.back = 0f;
        health.currentArmorHealthCombined = 2f;

        Fire(game, bob, "hold Space 0.5", () => !health.isAlive);
        game.WaitUntil(() => game.Show(Hud + "/Bottom/Chat/Content").Contains("\"alice was destroyed by bob\""));
        game.WaitUntil(() => bob.Show(game, Hud + "/Bottom/Chat/Content").Contains("\"Bounty collected: 20000\""));
        Assert.Contains("TankExplosion(Clone)\n", bob.Show(game, "/ExplosionPool/TankExplosion"));
        Assert.False(NetworkManager.Singleton.playerController.playerTank.activeSelf);
        // bob scores alice's bounty and adds half of it to his own (the arena's starting 2700), past 10k: everyone is told.
        Assert.Equal(12700u, bobOnServer.bounty);
        Assert.Equal(2700u, aliceOnServer.bounty);
        bob.Do("key F5");
        Assert.Contains("Text \"Kills\t\t1\\nDeaths\t0\\nScore\t20000\\nBounty\t12700\\n", bob.Show(game, Hud + "/Stats"));
        game.WaitUntil(() => game.Show(Hud + "/Bottom/Chat/Content").Contains("\"Bounty alert! bob just reached 10k bounty\""));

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

    [Fact]
    public void AFallBelowTheArenaRespawnsTheTankWithoutADeath()
    {
        using var game = new GameRun();
        game.LogIn("alice");
        game.Do("wait 1\n" + Enter(10, "Red") + "\nkey Escape\nwait 1");
        Controller controller = NetworkManager.Singleton.playerController;
        controller.tankProps.rigidBody.position = new Vector3(-20f, -101f, -20f);
        game.WaitUntil(() => !controller.playerHealth.isAlive);
        game.WaitUntil(() => controller.playerHealth.isAlive);
        game.Do("wait 1.5");
        Assert.InRange(Vector3.Distance(controller.playerTank.transform.position, new Vector3(-60f, 0.49f, -60f)), 0f, 0.5f);
        Assert.Equal(0, PlayerPool.Singleton.localPlayerManager.stats.deaths);
        Assert.DoesNotContain("destroyed", game.Show(Hud + "/Bottom/Chat/Content"));
    }

    [Fact]
    public void EachMissileKeyFiresItsMissileWhileAnyAreLeftAndDeactAndFlashHitsShowOnTheVictimsScreen()
    {
        using var game = new GameRun();
        // Missile Mayhem's second loadout: one deact and one flash missile.
        using var bob = Facing(game, 110, "Red", "Green", aliceLoadout: 1);
        ModulesController modules = NetworkManager.Singleton.playerController.tankModules;
        Assert.Contains("Weapons \"> PackI Laser\\nDeact Missile x1\\nFlash Missile x1\\n\"", game.Show(Hud + "/Inventory"));

        game.Do("key J\nwait 0.1");
        Assert.Equal(0, modules.deactMissiles);
        Assert.Contains("Deact(Clone) [at", game.Show("/WeaponPool/Deact"));
        game.WaitUntil(() => bob.Show(game, Hud + "/Deactivated").Contains("!!>> DEACTED <<!!"));
        // None left: J again fires nothing; the flash missile (I) after the shared cool-down still flies.
        Transform deacts = NetworkManager.Singleton.weaponPool.transform.GetChild(12);
        int fired = deacts.childCount;
        game.Do("wait 2.5\nkey J\nwait 0.1");
        Assert.Contains("Weapons \"> PackI Laser\\nFlash Missile x1\\n\"", game.Show(Hud + "/Inventory"));
        Assert.Equal(fired, deacts.childCount);
        game.Do("key I");
        game.WaitUntil(() => bob.Show(game, Hud + "/Flashed").Contains("!!>> FLASHED <<!!"));
    }

    [Fact]
    public void AnImpulseMissileKnocksTheTankItHitsBack()
    {
        using var game = new GameRun();
        // Impulse Wars' first loadout: impulse missiles.
        using var bob = Facing(game, 30, "Red", "Green", bobInRecon: $"click {Hud}/Loadouts/Standard/Loadout0");
        Rigidbody body = NetworkManager.Singleton.playerController.tankProps.rigidBody;
        Vector3 before = body.position;

        Fire(game, bob, "key F", () => body.linearVelocity.magnitude > 3f);
        // On the ground the drag comes back to the tank's default (2) by the end of the knock-back's second.
        HealthController health = NetworkManager.Singleton.playerController.playerHealth;
        game.WaitUntil(() => !health.dragModRunning);
        Assert.True(body.linearDamping > 1.5f, $"damping {body.linearDamping}");
        game.Do("wait 1");
        // Pushed away from bob, along his line of fire.
        Assert.True(Vector3.Distance(body.position, before) > 2f);
    }

    [Fact]
    public void ASecondImpulseHitKeepsTheTankImmuneToFallingDamageForItsOwnWindow()
    {
        using var game = new GameRun();
        using var bob = Facing(game, 30, "Red", "Green", bobInRecon: $"click {Hud}/Loadouts/Standard/Loadout0");
        Controller controller = NetworkManager.Singleton.playerController;
        HealthController health = controller.playerHealth;

        // Each impulse hit makes the tank immune to falling damage for 3 s; bob's second missile comes 2 s after his
        // first, so the immunity lasts past the first window.
        Fire(game, bob, "key F", () => health.lastHitByWhen > 0);
        float first = Time.time;
        uint firstHit = health.lastHitByWhen;
        Fire(game, bob, "wait 1.2\nkey F", () => health.lastHitByWhen > firstHit + 120);
        Assert.True(Time.time < first + 3f);
        game.WaitUntil(() => Time.time > first + 3.2f);
        Assert.True(controller.fallingDamageImmunity);
    }

    [Fact]
    public void AHeatRoundKnocksTheTankItHitsBack()
    {
        using var game = new GameRun();
        // The second regular loadout has the cannon; twelve HEAT rounds are added to it.
        using var bob = Facing(game, 10, "Red", "Green",
            bobInRecon: $"click {Hud}/Loadouts/Standard/Loadout1\nwait 0.5\ndclick {Hud}/Recon/Screen/Modules/HEAT Round\nwait 0.5");
        Rigidbody body = NetworkManager.Singleton.playerController.tankProps.rigidBody;
        Vector3 before = body.position;

        bob.Do("key Tab\nwait 1.2\nkey Tab\nwait 1.2");
        // 2500 on a Jackal of 600: about 4 m/s away from bob, stopped by the ground within a metre.
        Fire(game, bob, "key Space", () => body.linearVelocity.magnitude > 3f);
        game.Do("wait 1");
        Assert.True(Vector3.Distance(body.position, before) > 0.3f);
    }

    [Fact]
    public void TheCrosshairTheEnemyBoxTheRadarAndTheProximityRadarShowTheEnemy()
    {
        using var game = new GameRun();
        using var bob = Facing(game, 10, "Red", "Green");
        // On bob's tank the crosshair turns red; auto target (on at entry) picks him: his dot is highlighted, the box
        // shows his name in his colour, range and bounty.
        Assert.Contains("Crosshair5 [image RGBA(1.000, 0.000, 0.000, 1.000)]", game.Show(Hud + "/Crosshairs/Crosshair5"));
        Assert.Contains("tankObjects(Clone) [image RGBA(1.000, 1.000, 1.000, 1.000)]\n", game.Show(Hud + "/Radar/Pools/tankObjects"));
        string box = game.Show(Hud + "/EnemyBox/InfoBox");
        Assert.Contains("Name \"bob\" [color RGBA(0.000, 1.000, 0.000, 1.000)]", box);
        Assert.Contains("Info \"Range: 80m\\nBounty: 2700\"", box);
        Assert.Contains("Label \"AUTO TARGET\"", game.Show(Hud + "/AutoTarget"));

        // Z spots him by hand, L gives the choice back to auto target; V switches the proximity radar off.
        game.Do("key Z\nwait 0.2");
        Assert.Contains("Label \"MANUAL TARGET\"", game.Show(Hud + "/AutoTarget"));
        Assert.Contains("Name \"bob\"", game.Show(Hud + "/EnemyBox/InfoBox"));
        game.Do("key L\nwait 0.2");
        Assert.Contains("Label \"AUTO TARGET\"", game.Show(Hud + "/AutoTarget"));
        Assert.Contains("RadarOn \"RADAR\"\n", game.Show(Hud + "/Targets"));
        game.Do("key V\nwait 0.2");
        Assert.Contains("RadarOff \"RADAR OFF\"\n", game.Show(Hud + "/Targets"));
    }

    [Fact]
    public void AfterADeathTheReopenedStatSheetShowsTheNewNumbers()
    {
        const string Rows = "/UI/Lobbies/Leaderboard/List/Rows";
        using var game = new GameRun();
        game.server.accounts["alice"] = new server::Account("alice", "pw", 1) { stats = { new server::StatRecord {
            date = System.DateTime.UtcNow.AddDays(-1), arena = 10, tank = 0, kills = 3, deaths = 2, score = 5000 } } };
        // alice's sheet, seen once in the lobby, is cached.
        game.LogIn("alice");
        game.Do("wait 1\nclick /UI/Lobbies/Lobby/Leaderboard");
        game.WaitUntil(() => game.Show(Rows).Contains("Deaths \"2\""));
        game.Do("click " + Rows + "/ScoreRow(Clone)");
        game.WaitUntil(() => game.Show("/UI/StatSheet/Sheet").Contains("regularDeaths \"2\""));
        game.Do("click /UI/StatSheet/Sheet/Close\nclick /UI/Lobbies/Leaderboard/Back\nwait 0.5");

        using var bob = Facing(game, 10, "Red", "Green");
        HealthController health = NetworkManager.Singleton.playerController.playerHealth;
        health.shields.front = 0f;
        health.shields.back = 0f;
        health.currentArmorHealthCombined = 2f;
        Fire(game, bob, "hold Space 0.5", () => !health.isAlive);
        game.Do("wait 6\nkey LeftAlt+Q\nwait 7\nclick /UI/Lobbies/ArenaSelect/Back\nwait 0.5\nclick /UI/Lobbies/Lobby/Leaderboard");

        // The board itself stays as the client cached it; the sheet is fetched again.
        game.WaitUntil(() => game.Show(Rows).Contains("Name \"alice\""));
        game.Do("click " + Rows + "/ScoreRow(Clone)");
        game.WaitUntil(() => game.Show("/UI/StatSheet/Sheet").Contains("regularDeaths \"3\""));
    }
}
