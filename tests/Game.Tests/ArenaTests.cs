/*
 * Drives a full client and an in-process server through scripted command strings, and checks arena
 * play from the lobby to leaving: the arena select, joins, spawning, driving, chat, the server
 * clock, the camera, modules, map features and quitting. Each test builds its own GameRun in a
 * using block, logs in, and then passes newline-separated commands (click, dclick, key, type,
 * hold, wait, quit) to Do. Results are read three ways: Show dumps a UI or scene path as text,
 * game.server exposes the server's arenas and online players, and scene objects such as the tank
 * are read directly in the same process. State that arrives over the network is checked with
 * WaitUntil rather than a bare Assert. A second client, OtherPlayer, joins through game.port when
 * a test needs two players.
 */
extern alias server;
using UnityEngine;
using Xunit;
using static GameRun;

public class ArenaTests
{
    /// <summary>
    /// Root of the arena select screen; the tests append child paths such as /Arenas/Arena70,
    /// /Colors/Red and /Chat/Input to it.
    /// </summary>
    const string Select = "/UI/Lobbies/ArenaSelect";
    /// <summary>
    /// Scene path of the local player's tank object, whose Transform the tests read straight from
    /// the scene.
    /// </summary>
    const string Tank = "/NetworkManager/PlayerPool/LocalPlayer/Controller/Jackal";

    // From the lobby into an arena in a colour, as the player clicks through the arena select.
    static string Enter(int arena, string colour) =>
        $"click /UI/Lobbies/Lobby/Arenas\nclick {Select}/Arenas/Arena{arena}\nwait 0.3\nclick {Select}/Colors/{colour}\nwait 2";

    [Fact]
    public void TheArenaSelectListsTheArenasTheirPlayersAndItsChat()
    {
        using var game = new GameRun();
        game.LogIn("alice");
        game.Do("wait 1\nclick /UI/Lobbies/Lobby/Arenas\nclick " + Select + "/Arenas/Arena70");
        // These tests expect arena N's select screen to report location N + 10: Arena70 gives 80
        // here, Arena50 gives 60, and leaving arena 10 gives 20 in the tests below.
        game.WaitUntil(() => game.server.Online("alice").location == 80);
        string shown = game.Show(Select);
        // The first count after the arena name is 1 while only alice is on this select; it becomes
        // 2 once bob opens the same arena below.
        Assert.Contains("Arena70 [button] \"DecemX 1 0 0\"", shown);
        Assert.Contains("Arena10 [button] \"Arch 0 0 0 0 0\"", shown);
        // The trailing newline pins the match to the line's end, so the check fails if Green is
        // marked (inactive), as Blue is on the next line.
        Assert.Contains("Green [button] \"Green\"\n", shown);
        Assert.Contains("Blue [button] \"Blue\" (inactive)", shown);

        using var bob = new OtherPlayer(game.port);
        // bob's arena select counts alice from his login on.
        bob.Do(LogInCommands("bob") + "\nwait 1\nclick /UI/Lobbies/Lobby/Arenas");
        game.WaitUntil(() => bob.Show(game, Select + "/Arenas/Arena70").Contains("\"DecemX 1 0 0\""));
        bob.Do("click " + Select + "/Arenas/Arena70\nwait 0.5\n"
            + "type " + Select + "/Chat/Input hello arena lobby\nkey Return");
        // bob's arrival and his chat line are pushed to alice without any command of hers, so both
        // are polled for.
        game.WaitUntil(() => game.Show(Select + "/Arenas/Arena70").Contains("\"DecemX 2 0 0\""));
        game.WaitUntil(() => game.Show(Select + "/Chat/Content").Contains("bob: <color=white>hello arena lobby</color>"));

        game.Do("click " + Select + "/Back");
        // Back returns alice to the lobby, which the server reports as location 1, and the lobby's
        // own first line loses its (inactive) mark.
        game.WaitUntil(() => game.server.Online("alice").location == 1);
        Assert.DoesNotContain("(inactive)", game.Show("/UI/Lobbies/Lobby").Split('\n')[0]);
    }

    [Fact]
    public void AJoinIsRefusedWhenTheColourIsFull()
    {
        using var game = new GameRun();
        // Fills colour 1 of arena 50 up to maxPlayersPerColor with server-side players that have
        // no client, each with its own Session id (90, 91, ...). The Red click below must land on
        // that colour for the join to be refused.
        server::Arena kahuna = game.server.arenas[50];
        for (ushort slot = 0; slot < kahuna.maxPlayersPerColor; slot++)
            kahuna.players.Add(new server::ArenaPlayer(new server::Session((ushort)(90 + slot)), kahuna, 1, slot, 0));
        game.LogIn("alice");
        game.Do("wait 1\nclick /UI/Lobbies/Lobby/Arenas\nclick " + Select + "/Arenas/Arena50\nwait 0.5\nclick " + Select + "/Colors/Red");

        // The refusal arrives as a line in the select's chat, and the server keeps alice on arena
        // 50's select (location 60) instead of moving her into the arena.
        game.WaitUntil(() => game.Show(Select + "/Chat/Content").Contains("Join error: This team color is full. Please wait or try a different team color."));
        Assert.Equal(60, game.server.Online("alice").location);
    }

    [Fact]
    public void EnteringSpawnsTheTankInReconAtItsBaseAndAltQLeaves()
    {
        using var game = new GameRun();
        game.LogIn("alice");
        game.Do("wait 1\n" + Enter(10, "Red"));

        // After Enter, ArenaUI is the active screen, the tank waits in recon at its base, and the
        // server reports location 10, the arena's own number.
        Assert.DoesNotContain("(inactive)", game.Show("/UI/ArenaUI").Split('\n')[0]);
        Assert.Contains("Text \"RECON\"", game.Show("/UI/ArenaUI/OnRecon"));
        Assert.Contains("[at (-60.00, 1.75, -60.00)", game.Show(Tank));
        Assert.Contains("The approximate time is", game.Show("/UI/ArenaUI/Bottom/Chat/Content"));
        Assert.Equal(10, game.server.Online("alice").location);

        // Out of recon and landed, Alt+Q counts down; Escape cancels; a second Alt+Q leaves to the arena select.
        game.Do("key Escape\nwait 1\nkey LeftAlt+Q\nwait 0.5");
        // Half a second into the countdown, the shown number must be a single digit from 4 to 9,
        // and the trailing newline rules out anything after it.
        Assert.Matches("Countdown \"[4-9]\"\n", game.Show("/UI/ArenaUI/AltQ"));
        // A second Alt+Q during the countdown does not stop Escape from cancelling it.
        game.Do("key LeftAlt+Q\nwait 0.2\nkey Escape\nwait 0.5");
        Assert.Contains("(inactive)", game.Show("/UI/ArenaUI/AltQ/Countdown"));
        // The arena UI is still up six seconds later, which shows that the cancelled countdown did
        // not go on to leave by itself.
        game.Do("wait 6");
        Assert.DoesNotContain("(inactive)", game.Show("/UI/ArenaUI").Split('\n')[0]);
        // An Alt+Q left to run for seven seconds does leave: ArenaUI goes inactive, the select
        // becomes active, and the server moves alice to location 20.
        game.Do("key LeftAlt+Q\nwait 7");
        Assert.Contains("(inactive)", game.Show("/UI/ArenaUI").Split('\n')[0]);
        Assert.DoesNotContain("(inactive)", game.Show(Select).Split('\n')[0]);
        game.WaitUntil(() => game.server.Online("alice").location == 20);

        // A second arena, with no golden flag event: its drones start before they are ticked, its gold base is off.
        game.Do("click " + Select + "/Arenas/Arena71\nwait 0.3\nclick " + Select + "/Colors/Red\nwait 2");
        // The exception text must be empty, so entering a second arena after leaving the first
        // must raise nothing.
        Assert.Equal("", game.exceptions.ToString());
        Assert.Matches("Drone0 [^\n]*\\(inactive\\)", game.Show("/ArenaPool/Fields Of Glory/Bases/Gold"));
    }

    [Fact]
    public void UpDrivesTheTankForwardOnTheGround()
    {
        using var game = new GameRun();
        game.LogIn("alice");
        game.Do("wait 1\n" + Enter(10, "Red") + "\nkey Escape\nwait 1");
        // The client runs in the test's process, so this Transform follows the tank live while the
        // commands below run.
        Transform tank = GameObject.Find(Tank).transform;
        Vector3 start = tank.position;

        game.Do("hold UpArrow 2");

        Vector3 moved = tank.position - start;
        // The dot product with tank.forward counts only the travel along the tank's facing. More
        // than 5 units in two seconds therefore means it drove forward, not sideways or back.
        Assert.True(Vector3.Dot(moved, tank.forward) > 5f, "moved " + moved);
        // A height of 0 to 1.5 keeps the tank on the ground rather than thrown up.
        Assert.InRange(tank.position.y, 0f, 1.5f);
        Assert.True(NetworkManager.Singleton.playerController.grounded);
        // The speed readout must be a non-zero percentage with no leading zero.
        Assert.Matches("Value \"[1-9][0-9]*%\"", game.Show("/UI/ArenaUI/Speed"));

        // Under a low roof (its underside 0.3 above the hull) the tank still counts as grounded and drives on.
        game.Do("key Keypad0\nwait 2");
        // The roof is a 20 by 0.2 by 20 box centred 0.9 above the tank's position, so its
        // underside is 0.8 above that position. start is then reset, so only the drive under the
        // roof is measured.
        GameObject roof = new GameObject("Roof");
        roof.AddComponent<BoxCollider>().size = new Vector3(20f, 0.2f, 20f);
        roof.transform.position = tank.position + new Vector3(0f, 0.9f, 0f);
        start = tank.position;
        game.Do("wait 0.5\nhold UpArrow 1.5");
        Assert.True(NetworkManager.Singleton.playerController.grounded);
        Assert.True(Vector3.Distance(tank.position, start) > 1.5f, "moved " + (tank.position - start));
    }

    const string ArenaChat = "/UI/ArenaUI/Bottom/Chat";

    [Fact]
    public void PlayersInAnArenaSeeEachOtherChatByTeamMoveAndLeave()
    {
        using var game = new GameRun();
        game.LogIn("alice");
        game.Do("wait 1\n" + Enter(10, "Red"));
        using var bob = new OtherPlayer(game.port);
        bob.Do(LogInCommands("bob") + "\nwait 1\n" + Enter(10, "Green"));
        // Alice waits for bob's join notice, which arrives in her arena chat, before she reads his
        // copy from her pool.
        game.WaitUntil(() => game.Show(ArenaChat + "/Content").Contains("bob has joined the arena"));

        // Each sees the other's tank at its base, in its colour.
        ushort bobId = game.server.Online("bob").id;
        // Alice's client keys its player pool by the server's session id, so bob's id from the
        // server finds his copy there. Bob picked Green, which shows as colorId 2.
        PlayerManager bobCopy = PlayerPool.Singleton.players[bobId];
        Assert.Equal(2, bobCopy.color.colorId);
        // Bob's copy must stand within 0.1 of the Green base (-60, 1.75, 60), and bob must see
        // alice at (-60, 1.75, -60) heading 45.
        game.WaitUntil(() => bobCopy.tankObject.activeInHierarchy && Vector3.Distance(bobCopy.tankObject.transform.position, new Vector3(-60f, 1.75f, 60f)) < 0.1f);
        game.WaitUntil(() => bob.Show(game, "/NetworkManager/PlayerPool").Contains("[at (-60.00, 1.75, -60.00), heading 45"));

        // A team line reaches the same colour only; an arena line reaches everyone.
        game.Do("key Quote\ntype " + ArenaChat + "/TeamInput red only\nkey Return\nwait 0.2\nkey Slash\ntype " + ArenaChat + "/Input hi all\nkey Return");
        // Bob's chat must get the arena line that alice typed after Slash, while the team line she
        // typed after Quote must never appear there.
        game.WaitUntil(() => bob.Show(game, ArenaChat + "/Content").Contains("Line(Clone) \"alice: hi all\""));
        Assert.DoesNotContain("red only", bob.Show(game, ArenaChat + "/Content"));

        // bob drives: alice's copy follows him.
        bob.Do("key Escape\nwait 1\nhold UpArrow 2\nwait 1");
        // The distance is measured from (-60, 0.5, 60), below the spawn height of 1.75. A copy
        // still at the spawn is about 1.25 away, which does not pass the 2-unit check.
        game.WaitUntil(() => Vector3.Distance(bobCopy.tankObject.transform.position, new Vector3(-60f, 0.5f, 60f)) > 2f);

        // bob leaves with Alt+Q: alice sees him go.
        bob.Do("key LeftAlt+Q\nwait 7");
        game.WaitUntil(() => game.Show(ArenaChat + "/Content").Contains("bob has left the arena"));
        Assert.False(bobCopy.tankObject.activeInHierarchy);
    }

    [Fact]
    public void TheServerClockGivesTheHourAndNightLightsAndAnIdlePlayerIsSentOut()
    {
        using var game = new GameRun();
        // 808000 ticks is two minutes before 18:00, when night falls.
        game.server.tick = 808000;
        game.LogIn("alice");
        game.Do("wait 1\n" + Enter(10, "Red"));

        // Two minutes before 18:00 is 17:58, which the message gives as the whole hour 1700 with
        // the word evening.
        Assert.Contains("The approximate time is 1700 hours evening", game.Show(ArenaChat + "/Content"));
        Assert.Contains("Lights (inactive)", game.Show("/ArenaPool/Arch/Lighting"));
        // The longer wait limit of 40 s lets the game clock pass 18:00, when the arena's Lights
        // object turns active.
        game.WaitUntil(() => !game.Show("/ArenaPool/Arch/Lighting").Contains("Lights (inactive)"), 40f);

        // With afkSeconds at 3, an idle alice must be sent back to the select within the 60 s
        // limit, leaving ArenaUI inactive.
        game.server.afkSeconds = 3;
        game.WaitUntil(() => !game.Show(Select).Split('\n')[0].Contains("(inactive)"), 60f);
        Assert.Contains("(inactive)", game.Show("/UI/ArenaUI").Split('\n')[0]);
    }

    [Fact]
    public void TheCameraFollowsTheTurretAimsAndSpectatorModeFlies()
    {
        using var game = new GameRun();
        game.LogIn("alice");
        game.Do("wait 1\n" + Enter(10, "Red") + "\nkey Escape\nwait 1\nhold UpArrow 1");
        Controller controller = NetworkManager.Singleton.playerController;
        Transform camera = UIController.Singleton.gameCamera.transform;
        // After driving, the camera must stay between 2 and 10 units from the tank.
        Assert.InRange(Vector3.Distance(camera.position, controller.playerTank.transform.position), 2f, 10f);

        float aim = controller.playerAim.cameraTransform.eulerAngles.y;
        game.Do("hold A 0.5");
        // Comparing yaw-only rotations with Quaternion.Angle handles the wrap at 360: 355 and 5
        // degrees are 10 apart, not 350. Holding A must turn the aim by more than 10 degrees in
        // half a second.
        Assert.True(Quaternion.Angle(Quaternion.Euler(0f, aim, 0f), Quaternion.Euler(0f, controller.playerAim.cameraTransform.eulerAngles.y, 0f)) > 10f);

        // The current arena's first child is read as the spectator object. After
        // LeftControl+Alpha0 it must fly more than 1 unit, while the camera stays within 2 to 10
        // units of the tank.
        Transform spectator = ArenaPool.Singleton.currentArena.GetChild(0);
        Vector3 start = spectator.position;
        game.Do("key LeftControl+Alpha0\nhold UpArrow 1");
        Assert.True(controller.inSpecMode);
        Assert.True(Vector3.Distance(start, spectator.position) > 1f);
        Assert.InRange(Vector3.Distance(camera.position, controller.playerTank.transform.position), 2f, 10f);
    }

    [Fact]
    public void TheMagnifierZoomsFromThePracticeArenasLongerCullingDistance()
    {
        using var game = new GameRun();
        game.LogIn("alice");
        game.Do("wait 1\n" + Enter(90, "Red") + "\nclick /UI/ArenaUI/Recon/Screen/Tanks/Phantom\nwait 0.3\n"
            + "dclick /UI/ArenaUI/Recon/Screen/Modules/Magnifier\nwait 0.5\nkey Escape\nwait 1");
        // Arena 90 gives the TankBaseArmored layer a culling distance of 100, read from the tank
        // camera once the Phantom has its Magnifier.
        Assert.Equal(100f, CameraCulling.Singleton.tankCamera.layerCullDistances[(int)ArenaDetails.Layers.TankBaseArmored]);

        // Zoomed in and reset to x1.0, the culling distance is the arena's 100 again.
        game.Do("hold KeypadPlus 1\nkey KeypadMultiply\nwait 0.2");
        Assert.Contains("Consumables \"Magnifier x1.0\\n\"", game.Show("/UI/ArenaUI/Inventory"));
        // This overload rounds both values to one decimal place, so 100.04 passes and 100.06
        // (rounded to 100.1) fails.
        Assert.Equal(100f, CameraCulling.Singleton.tankCamera.layerCullDistances[(int)ArenaDetails.Layers.TankBaseArmored], 1);
    }

    [Fact]
    public void ThrustersEndATurboEvenAfterASecondTurboKey()
    {
        using var game = new GameRun();
        game.LogIn("alice");
        // A Mammoth with two Turbo Boosts and a Thrusters Pack.
        game.Do("wait 1\n" + Enter(10, "Red") + "\nclick /UI/ArenaUI/Recon/Screen/Tanks/Mammoth\nwait 0.3\n"
            + "dclick /UI/ArenaUI/Recon/Screen/Modules/Turbo Boost\nwait 0.5\ndclick /UI/ArenaUI/Recon/Screen/Modules/Turbo Boost\nwait 0.5\n"
            + "dclick /UI/ArenaUI/Recon/Screen/Modules/Thrusters Pack\nwait 0.5\nkey Escape\nwait 1.5");
        // Two double-clicks on Turbo Boost stack into one inventory entry counted x2.
        Assert.Contains("Turbo Boost x2", game.Show("/UI/ArenaUI/Inventory"));

        // Turbo, T again while it runs, then the thrusters: once landed, the tank is no longer pushed.
        game.Do("key T\nwait 0.5\nkey T\nwait 0.3\nhold Keypad1 0.3\nwait 1.5");
        Transform tank = NetworkManager.Singleton.playerController.playerTank.transform;
        // landed is taken 1.5 s after the thrusters; if either turbo still pushed, the tank would
        // move more than 0.5 units in the next 1.5 s.
        Vector3 landed = tank.position;
        game.Do("wait 1.5");
        Assert.True(Vector3.Distance(landed, tank.position) < 0.5f, "moved " + (tank.position - landed));
    }

    [Fact]
    public void TeleportersBarriersAndWallsActOnTheTankByColour()
    {
        using var game = new GameRun();
        game.LogIn("alice");
        game.Do("wait 1\n" + Enter(10, "Red") + "\nkey Escape\nwait 1");
        Transform tank = NetworkManager.Singleton.playerController.playerTank.transform;

        // Backwards onto the Red teleporter behind the spawn: it moves the tank to its linked pad.
        game.Do("hold DownArrow 4");
        Assert.InRange(Vector3.Distance(tank.position, new Vector3(30f, 0.5f, 70f)), 0f, 5f);

        // From the spawn towards the centre: through the Red barrier, stopped by the Blue one.
        game.Do("quit");
        // Quitting, restarting and entering again put the tank back at its spawn, so the
        // teleporter drive does not affect the second drive.
        game.Restart();
        game.LogIn("alice");
        game.Do("wait 1\n" + Enter(10, "Red") + "\nkey Escape\nwait 1\nhold UpArrow 12");
        // The Transform is read again after the new entry instead of reusing the one from before
        // the restart.
        tank = NetworkManager.Singleton.playerController.playerTank.transform;
        // Together the checks need -10 <= x < 20. From the spawn at x = -60, the tank must cover
        // at least 50 units, and an x of 20 or more fails the next check.
        Assert.InRange(tank.position.x, -10f, 25f);
        Assert.True(tank.position.x < 20f, "past the Blue barrier at " + tank.position);
    }

    [Fact]
    public void OnlyAGroundedTankDrivesAndAnOverturnedOneFlipsBack()
    {
        using var game = new GameRun();
        game.LogIn("alice");
        game.Do("wait 1\n" + Enter(10, "Red") + "\nkey Escape\nwait 1");
        Controller controller = NetworkManager.Singleton.playerController;
        Rigidbody body = controller.tankProps.rigidBody;
        Assert.True(controller.grounded);

        // High in the air the throttle drives nothing.
        body.position = body.position + new Vector3(0f, 30f, 0f);
        game.Do("wait 0.1\nhold UpArrow 0.5");
        Assert.False(controller.grounded);
        // Only horizontal velocity is checked, because the raised tank is falling while the
        // throttle is held.
        Assert.InRange(new Vector3(body.linearVelocity.x, 0f, body.linearVelocity.z).magnitude, 0f, 0.5f);
        game.Do("wait 4");
        // After four seconds, the fallen tank must count as grounded again.
        Assert.True(controller.grounded);

        // On its roof: the flip notice shows, and turning flips it back.
        body.rotation = Quaternion.Euler(0f, 45f, 180f);
        // With its roll at 180 and yaw at 45, the tank lies on its roof, and it is lifted one unit
        // before the wait.
        body.position = body.position + new Vector3(0f, 1f, 0f);
        game.Do("wait 1");
        Assert.True(controller.upsideDown);
        Assert.DoesNotContain("Panel [image RGBA(1.000, 1.000, 1.000, 1.000)] (inactive)", game.Show("/UI/ArenaUI/Flipping"));
        game.Do("hold LeftArrow 4\nwait 2");
        Assert.False(controller.upsideDown);
        // An up.y above 0.5 means the tank's up axis is less than 60 degrees from vertical, so it
        // is right side up again.
        Assert.True(body.transform.up.y > 0.5f);
    }

    [Fact]
    public void QuittingInAnArenaLeavesItAndLogsOut()
    {
        using var game = new GameRun();
        game.LogIn("alice");
        game.Do("wait 1\n" + Enter(10, "Red"));
        // Alice must be the only player in arena 10 before quitting; after the quit, the server
        // drops both her online entry and her arena player.
        Assert.Single(game.server.arenas[10].players);

        game.Do("quit");
        game.WaitUntil(() => game.server.Online("alice") == null);
        Assert.Empty(game.server.arenas[10].players);
    }

    [Fact]
    public void ARampBouncesAKnockedBackTankOnly()
    {
        using var game = new GameRun();
        game.LogIn("alice");
        game.Do("wait 1\n" + Enter(10, "Red") + "\nkey Escape\nwait 1");
        Controller controller = NetworkManager.Singleton.playerController;
        Rigidbody body = controller.tankProps.rigidBody;

        // Driven onto the ramp (at (30, 0, 0), rising along z), the tank only climbs it.
        body.position = new Vector3(30f, 1f, -16f);
        // The tank is placed 16 units before the ramp's centre along z with identity rotation, so
        // it faces +z and drives straight up the slope.
        body.rotation = Quaternion.identity;
        game.Do("wait 1.5\nhold UpArrow 3");
        Assert.Equal(0, controller.bounces);

        // Knocked towards it, as a hit's knock-back does, the ramp bounces the tank.
        body.position = new Vector3(30f, 1f, -11f);
        // This time the tank starts 11 units before the ramp's centre, at rest and facing +z,
        // before the knock-back is applied.
        body.rotation = Quaternion.identity;
        body.linearVelocity = Vector3.zero;
        game.Do("wait 1.5");
        // The force is 18 times the body's mass along +z. The tank must then count one bounce and
        // move upward faster than 1 unit per second.
        controller.playerHealth.HitByForce(new Vector3(0f, 0f, 18f * body.mass), Vector3.zero, true);
        game.Do("wait 0.6");
        Assert.Equal(1, controller.bounces);
        Assert.True(body.linearVelocity.y > 1f);
    }
}
