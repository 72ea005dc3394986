extern alias server;
using Xunit;
using static DronesTests;
using static GameRun;

public class StationsTests
{
    const string Chat = "/UI/ArenaUI/Bottom/Chat/Content";
    const string Stations = "/ArenaPool/Arch/ReconStations";

    // A run whose clock is past the stations' first 120 s (the client counts them from tick 0).
    static GameRun Game()
    {
        GameRun game = new GameRun();
        game.server.tick = 20000;
        return game;
    }

    // alice enters Arch in Red and, in recon, changes her tank (which empties its slots) and picks her modules.
    static void Alice(GameRun game, string tank, params string[] modules)
    {
        game.LogIn("alice");
        game.Do("wait 1\n" + Enter("Red") + "\nclick /UI/ArenaUI/Recon/Screen/Tanks/" + tank + "\nwait 0.5");
        foreach (string module in modules)
            game.Do("dclick /UI/ArenaUI/Recon/Screen/Modules/" + module + "\nwait 0.2");
        game.Do("key Escape\nwait 2");
    }

    [Fact]
    public void AGunIsReplacedAfterItsWaitACaptureRecoloursTheStationOnBothScreensAndAnEnemyGunShootsAndIsShotDown()
    {
        using GameRun game = Game();
        server::Station[] stations = game.server.arenas[10].Stations;
        game.server.captureSeconds = 2;
        // Red's base gun is down; a Green gun, worn down to its last hits, stands on station 5 (0, 40).
        stations[0].gunAlive = false;
        stations[5].colorId = 2;
        stations[5].gunAlive = true;
        stations[5].gunHp = 20;
        Alice(game, "Mammoth", "Station Capture", "Station Gun", "PackII Laser");
        using OtherPlayer bob = Bob(game);

        // On her own base station, Alpha6: the wait (the gun went down just now), then once it is over a new gun, on both
        // screens.
        stations[0].gunDiedTick = game.server.tick;
        game.Do("key Alpha6");
        game.WaitUntil(() => game.Show(Chat).Contains("\"Station gun may be replaced in 04:5"));
        stations[0].gunDiedTick -= 300 * 120;
        game.Do("key Alpha6");
        game.WaitUntil(() => game.Show(Chat).Contains("\"Reload station gun replaced. Score received: 2250\""));
        Assert.Contains("Gun [gun colour 1, on]", game.Show(Stations + "/Station0"));
        game.WaitUntil(() => bob.Show(game, Stations + "/Station0").Contains("Gun [gun colour 1, on]"));

        // On the neutral station 4 (0, -40), Alpha7: a Red drone flies to it; at the capture it turns Red on both screens.
        Place(game, 0f, -40f);
        game.Do("key Alpha7");
        game.WaitUntil(() => game.Show(Chat).Contains("\"Station capture started\""));
        game.WaitUntil(() => game.Show(Chat).Contains("\"Reload station capture successful. Score received: 1125\""));
        Assert.Contains("Station4 [station colour 1", game.Show(Stations + "/Station4"));
        game.WaitUntil(() => bob.Show(game, Stations + "/Station4").Contains("Station4 [station colour 1"));

        // 10 south of the Green gun it shoots alice (no drone is near); a level burst brings it down for its score.
        Place(game, 5f, 25f);
        game.WaitUntil(() => !game.Show("/UI/ArenaUI/Shields/Armor").Contains("\"300\""));
        game.Do("hold Space 4");
        game.WaitUntil(() => game.Show(Chat).Contains("\"Enemy reload station gun destroyed. Score received: 562\""));
        game.WaitUntil(() => bob.Show(game, Stations + "/Station5").Contains("Gun [gun colour 2, off]"));
    }

    [Fact]
    public void AStationCapturedWhileAliceWasAwayTakesHerReconWhenSheComesBack()
    {
        using GameRun game = Game();
        game.server.captureSeconds = 2;
        Alice(game, "Jackal", "Station Capture");
        Place(game, 0f, -40f);
        game.Do("key Alpha7");
        game.WaitUntil(() => game.Show(Chat).Contains("\"Station capture started\""));

        // She leaves while the Red drone is on its way; the capture ends without her.
        game.Do("key LeftAlt+Q");
        game.WaitUntil(() => game.server.Online("alice").location == 20, 20f);
        Assert.Null(game.server.arenas[10].Stations[4].captureDrone);

        // Back in Arch, on station 4, now Red: recon.
        game.Do("click /UI/Lobbies/ArenaSelect/Colors/Red\nwait 2\nkey Escape\nwait 2");
        Place(game, 0f, -40f);
        game.WaitUntil(() => game.Show("/UI/ArenaUI/OnRecon").Contains("Text \"RECON\""));
    }

    [Fact]
    public void AStationCapturedWithinTheImmunityIsRefusedWithTheTimeLeft()
    {
        using GameRun game = Game();
        // Green captured station 4 just now; alice, entering later, has not seen it happen.
        server::Station station = game.server.arenas[10].Stations[4];
        station.colorId = 2;
        station.captured = true;
        station.capturedTick = game.server.tick;
        Alice(game, "Jackal", "Station Capture");
        Place(game, 0f, -40f);

        game.Do("key Alpha7");
        game.WaitUntil(() => game.Show(Chat).Contains("\"Station capture immunity still enabled for another 04:5"));
        Assert.Null(station.captureDrone);

        // Once the 300 s are over, the same request starts a capture.
        station.capturedTick -= 300 * 120;
        game.Do("key Alpha7");
        game.WaitUntil(() => game.Show(Chat).Contains("\"Station capture started\""));
        Assert.NotNull(station.captureDrone);
    }

    [Fact]
    public void HitsOnTheDronesAndGunsOfOnesOwnColourAreRefused()
    {
        using GameRun game = Game();
        Alice(game, "Jackal");
        server::Arena arch = game.server.arenas[10];

        // 26 south of Red's drone 2 (-58.26, 3, -50.15), aimed 3 degrees up: the hits are reported, the drone keeps its HP.
        Place(game, -58.26f, -76f);
        game.Do("hold W 0.05\nhold Space 3");
        game.WaitUntil(() => game.server.lastReceived.ContainsKey((ushort)ClientToServerId.DroneHealthUpdate));
        Assert.Equal((ushort)2, (ushort)game.server.lastReceived[(ushort)ClientToServerId.DroneHealthUpdate][1]);
        Assert.Equal(server::GameServer.droneHp, arch.Drones[2].hp);

        // 15 south of Red's base gun (-65, 1.5, -55), level: likewise.
        Place(game, -65f, -70f);
        game.Do("hold Space 3");
        game.WaitUntil(() => game.server.lastReceived.ContainsKey((ushort)ClientToServerId.ReconGunHealthUpdate));
        Assert.Equal(server::GameServer.gunHp, arch.Stations[0].gunHp);
        Assert.Contains("Gun [gun colour 1, on]", game.Show(Stations + "/Station0"));
    }
}
