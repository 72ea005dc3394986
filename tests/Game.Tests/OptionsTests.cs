/*
 * Checks that options and key bindings are written to JSON files in the application's persistent
 * data folder, applied to the running game, and read back after game.Restart starts the client
 * again over the same files. Saved reads a file as raw text so assertions can match exact
 * serialized fragments. Some tests edit those files directly before a restart to see what loading
 * does with another version, a cut-short file or an unknown key name.
 */
using System.IO;
using UnityEngine;
using Xunit;
using static GameRun;

public class OptionsTests
{
    /// <summary>
    /// Returns the whole text; the assertions match fragments with no space after the colon, so
    /// they rely on that compact form.
    /// </summary>
    static string Saved(string file) => File.ReadAllText(Path.Combine(Application.persistentDataPath, file));

    [Fact]
    public void OptionsAreSavedAppliedAndShownAtTheNextStart()
    {
        using var game = new GameRun();
        game.LogIn("alice");
        // Opens the options panel from the lobby, sets both volumes and the resolution, flips
        // three toggles, and saves.
        game.Do("wait 1\nclick /UI/Lobbies/Lobby/Options\nset /UI/Options/masterVolume 0.8\nset /UI/Options/musicVolume 0.4\nclick /UI/Options/toggleFullScreen"
            + "\nset /UI/Options/screenResolution 1600x900\nclick /UI/Options/toggleGameTips\nclick /UI/Options/toggleChatProfanityFilter\nclick /UI/Options/Save");

        string settings = Saved("settings.json");
        foreach (string value in new[] { "\"MasterVolume\":0.8", "\"MusicVolume\":0.4", "\"FullScreen\":false", "\"ScreenWidth\":1600", "\"ScreenHeight\":900",
            "\"GameTips\":false", "\"ChatProfanityFilter\":false" })
            Assert.Contains(value, settings);
        // Saving also applies the values: music plays at 0.4, the listener at 0.8, and the screen
        // is 1600x900 windowed.
        Assert.Contains("[playing, volume 0.4]", game.Show("/AudioTrackController"));
        Assert.Contains("[listener volume 0.8]", game.Show("/UI"));
        Assert.Contains("[screen 1600x900 windowed]", game.Show("/UserPrefs"));
        // With the profanity filter off, alice's own line is shown unmasked.
        game.Do("click /UI/Options/Back\n" + Say("oh shit"));
        Assert.Contains("alice: <color=white>oh shit</color>", game.Show("/UI/Lobbies/Lobby/Chat/Content"));

        // The restart keeps the saved files, so the options panel shows the saved values before
        // any login.
        game.Restart();
        string options = game.Show("/UI/Options");
        Assert.Contains("masterVolume [slider 0.8]", options);
        Assert.Contains("musicVolume [slider 0.4]", options);
        Assert.Contains("toggleFullScreen [toggle off]", options);
        Assert.Contains("toggleChatProfanityFilter [toggle off]", options);
        game.LogIn("alice");
        game.Do("wait 1\nclick /UI/Lobbies/Lobby/Options");
        Assert.Contains("Label \"1600x900\"", game.Show("/UI/Options/screenResolution"));
        // The first entry, selected again when the panel opens, is shown too.
        game.Do("set /UI/Options/screenResolution 1280x720\nclick /UI/Options/Save\nclick /UI/Options/Back\nclick /UI/Lobbies/Lobby/Options");
        Assert.Contains("Label \"1280x720\"", game.Show("/UI/Options/screenResolution"));
    }

    [Fact]
    public void ResetAndAnotherVersionBringBackTheDefaults()
    {
        using var game = new GameRun();
        game.LogIn("alice");
        // Defaults resets the panel only; the file still holds 0.5 until Reset is clicked.
        game.Do("wait 1\nclick /UI/Lobbies/Lobby/Options\nset /UI/Options/masterVolume 0.5\nclick /UI/Options/Save\nclick /UI/Options/Defaults");
        Assert.Contains("masterVolume [slider 1]", game.Show("/UI/Options"));
        Assert.Contains("\"MasterVolume\":0.5", Saved("settings.json"));
        game.Do("click /UI/Options/Reset");
        // Reset writes the default volume 1 to the file.
        Assert.Contains("\"MasterVolume\":1", Saved("settings.json"));

        // A file marked with another version and a changed volume is dropped at the next start:
        // the panel shows 1 and the file is rewritten with version 1.
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "settings.json"), Saved("settings.json").Replace("\"Version\":1", "\"Version\":2").Replace("\"MasterVolume\":1", "\"MasterVolume\":0.3"));
        game.Restart();
        Assert.Contains("masterVolume [slider 1]", game.Show("/UI/Options"));
        Assert.Contains("\"Version\":1", Saved("settings.json"));

        // A file cut short is unreadable: the defaults are written again.
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "settings.json"), "{\"Version\":1,\"MasterVol");
        game.Restart();
        Assert.Contains("\"MasterVolume\":1", Saved("settings.json"));
    }

    [Fact]
    public void AKeyBindingIsSavedAndShownAtTheNextStart()
    {
        using var game = new GameRun();
        game.LogIn("alice");
        // Clicking FireMain starts listening, K is pressed, and the short wait lets the key be
        // taken before Save.
        game.Do("wait 1\nclick /UI/Lobbies/Lobby/Controls\nclick /UI/Controls/FireMain\nkey K\nwait 0.1\nclick /UI/Controls/Save");

        Assert.Contains("\"FireMain\":\"K\"", Saved("controls.json"));
        // The input manager maps FireMain to K right away, not only after a restart.
        Assert.Equal(KeyCode.K, CustomInputManager.Singleton.GetKeyForAction(KeybindingActions.FireMain));
        game.Restart();
        game.LogIn("alice");
        game.Do("wait 1\nclick /UI/Lobbies/Lobby/Controls");
        Assert.Contains("Placeholder \"K\"", game.Show("/UI/Controls/FireMain"));
    }

    [Fact]
    public void KeysAreRefusedResetAndReadAsTheCodeReadsThem()
    {
        using var game = new GameRun();
        game.LogIn("alice");
        // Escape leaves the field empty and focused, so Escape itself is not bound.
        game.Do("wait 1\nclick /UI/Lobbies/Lobby/Controls\nclick /UI/Controls/FireMain\nkey Escape\nwait 0.1");
        Assert.Contains("FireMain [input \"\", focused]", game.Show("/UI/Controls/FireMain"));

        // Reset after saving brings FireMain back to Space in the file and in the field.
        game.Do("key K\nwait 0.1\nclick /UI/Controls/Save\nclick /UI/Controls/Reset");
        Assert.Contains("\"FireMain\":\"Space\"", Saved("controls.json"));
        Assert.Contains("Placeholder \"Space\"", game.Show("/UI/Controls/FireMain"));

        // A name typed in another case is saved as the key's name; one that is no key keeps the binding shown.
        game.Do("type /UI/Controls/Recenter k\ntype /UI/Controls/Turbo Banana\nclick /UI/Controls/Save");
        // k is stored as K, in the file and in the input manager, while Banana leaves Turbo on T.
        Assert.Contains("\"Recenter\":\"K\"", Saved("controls.json"));
        Assert.Contains("\"Turbo\":\"T\"", Saved("controls.json"));
        Assert.Equal(KeyCode.K, CustomInputManager.Singleton.GetKeyForAction(KeybindingActions.Recenter));

        // An unknown name stops the loading there: the actions before it keep their keys, the rest are unbound.
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "controls.json"), Saved("controls.json").Replace("\"FireMain\":\"Space\"", "\"FireMain\":\"Banana\""));
        game.Restart();
        // AimUp, read before FireMain, keeps W; FireMain itself gets KeyCode.None.
        Assert.Equal(KeyCode.W, CustomInputManager.Singleton.GetKeyForAction(KeybindingActions.AimUp));
        Assert.Equal(KeyCode.None, CustomInputManager.Singleton.GetKeyForAction(KeybindingActions.FireMain));
    }

    [Fact]
    public void TheMenuTrackPlaysOnceAtATimeAtTheSavedVolume()
    {
        using var game = new GameRun();
        // The music volume is set to 0.5 in the file and the client restarted so the menu track
        // starts at that volume.
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "settings.json"), Saved("settings.json").Replace("\"MusicVolume\":1", "\"MusicVolume\":0.5"));
        game.Restart();

        // Each round logs in, stops the server so the client falls back to the intro, and starts
        // the server again; after every round exactly one track is playing at 0.5.
        for (int i = 0; i < 3; i++)
        {
            game.LogIn("alice");
            game.WaitUntil(() => game.Show("/UI/Intro").StartsWith("/UI/Intro (inactive)"));
            game.server.Stop();
            game.WaitUntil(() => !game.Show("/UI/Intro").StartsWith("/UI/Intro (inactive)"));
            // The server starts again on the same port so the next login can connect.
            game.server.Start(game.port);
            game.Do("wait 0.5");
            string music = game.Show("/AudioTrackController");
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(music, @"\[playing, volume 0\.5\]"));
        }
    }
}
