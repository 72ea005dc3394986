extern alias server;
using System.Linq;
using UnityEngine;
using Xunit;
using static GameRun;

public class DronesTests
{
    const string Chat = "/UI/ArenaUI/Bottom/Chat/Content";
    const string Drone8 = "/ArenaPool/Arch/Bases/Green/Drone8";

    internal static string Enter(string colour) =>
        $"click /UI/Lobbies/Lobby/Arenas\nclick /UI/Lobbies/ArenaSelect/Arenas/Arena10\nwait 0.5\nclick /UI/Lobbies/ArenaSelect/Colors/{colour}\nwait 2";

    // bob, in another program, logs in and enters Arch in Green, each step once the server has seen the one before;
    // alice sees him join.
    internal static OtherPlayer Bob(GameRun game)
    {
        OtherPlayer bob = new OtherPlayer(game.port);
        bob.LogIn(game, "bob");
        bob.Do("wait 1\nclick /UI/Lobbies/Lobby/Arenas\nclick /UI/Lobbies/ArenaSelect/Arenas/Arena10");
        game.WaitUntil(() => game.server.Online("bob").location == 20);
        bob.Do("wait 0.5\nclick /UI/Lobbies/ArenaSelect/Colors/Green");
        game.WaitUntil(() => game.Show(Chat).Contains("bob has joined the arena"));
        return bob;
    }

    // The local tank set down at (x, z), facing north, its turret level and straight ahead.
    internal static void Place(GameRun game, float x, float z)
    {
        Controller controller = NetworkManager.Singleton.playerController;
        controller.tankProps.rigidBody.position = new Vector3(x, controller.playerTank.GetComponent<BoxCollider>().size.y / 2f + 0.1f, z);
        controller.tankProps.rigidBody.rotation = Quaternion.identity;
        controller.playerAim.Reset();
        game.Do("wait 0.5");
    }

    [Fact]
    public void ADroneIsCalledToTheTankShootsAnEnemyInRangeIsShotDownOnBothScreensAndComesBack()
    {
        using var game = new GameRun();
        game.server.droneRespawnSeconds = 5;
        game.LogIn("alice");
        game.Do("wait 1\n" + Enter("Red"));
        using OtherPlayer bob = Bob(game);

        // With the Drone Controller (picked in recon), Alpha9 calls the nearest Red drone down beside the tank.
        Controller controller = NetworkManager.Singleton.playerController;
        game.Do("dclick /UI/ArenaUI/Recon/Screen/Modules/Drone Controller\nkey Escape\nwait 1.5\nhold UpArrow 3\nwait 2");
        Assert.Contains("Drone Controller ready\\n", game.Show("/UI/ArenaUI/Inventory/Consumables"));
        game.Do("key Alpha9");
        Vector3 tank = controller.playerTank.transform.position;
        DroneGun[] red = ArenaPool.Singleton.ArenaBases(0).GetComponentsInChildren<DroneGun>().Where(d => d.colorId == 1).ToArray();
        game.WaitUntil(() => red.Any(d => Vector3.Distance(new Vector3(d.transform.position.x, 0f, d.transform.position.z), new Vector3(tank.x, 0f, tank.z)) < 0.1f
            && !d.isMoving), 20f);

        // Among the Green drones, alice is shot at.
        Place(game, -50f, 45f);
        game.WaitUntil(() => !game.Show("/UI/ArenaUI/Shields/TextUpper").Contains("\"50\""));

        // From out of their range, 26 south of Green drone 8, aimed 3 degrees up: it goes down on both screens, alice scores.
        Place(game, -52.34f, 28f);
        // Worn down to its last hits (packed id 17: Green's drone 8), so that two or three shots finish it.
        game.server.arenas[10].Drones[17].hp = 30;
        game.Do("hold W 0.05\nhold Space 5");
        game.WaitUntil(() => game.Show(Drone8).Contains(", down]"));
        Assert.Contains("\"Enemy drone destroyed. Score received: 112\"", game.Show(Chat));
        Assert.Contains(", down]", bob.Show(game, Drone8));

        // The server's spawnDrone brings it back.
        game.WaitUntil(() => !game.Show(Drone8).Contains(", down]") && game.Show(Drone8).Contains("[drone at (-52.34, 3.00, 53.57)]"));
    }
}
