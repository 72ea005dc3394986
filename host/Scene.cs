// Host: does the Unity player's part of loading the game's scene: builds in code the objects, components and values the scripts find.
using System;
using System.Reflection;
using Enviro;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

/// <summary>
/// The scene of the intro and lobby screens, with every object their Awake, OnEnable and Start reach. Build makes the
/// objects, sets the serialized values and references, then wakes the active behaviours as a scene load does; Start
/// follows in the first Engine.Frame. Screens and controls sit under /UI (see the README for their paths).
/// </summary>
public static partial class Scene
{
    public static void Build(string ip, ushort port)
    {
        // Project settings: the physics step is the tick rate shared with the server; the layer names the code asks for.
        Time.fixedDeltaTime = 1f / 120f;
        foreach (ArenaDetails.Layers layer in Enum.GetValues(typeof(ArenaDetails.Layers)))
            LayerMask.layerNames[(int)layer] = layer.ToString();
        LayerMask.layerNames[6] = "Self";
        LayerMask.layerNames[9] = "Recon";

        Engine.building = true;

        // Prefabs: templates under an inactive root never wake; their clones come out live.
        Transform prefabs = Obj("Prefabs", null, false).transform;
        PlayerManager playerTemplate = Obj("Player", prefabs).AddComponent<PlayerManager>();
        Tanks(playerTemplate.transform);
        Button playerButton = Ui("PlayerButton", prefabs).AddComponent<Button>();
        Text("Name", playerButton.transform);
        Text("Rank", playerButton.transform);
        Emblems("Emblems", playerButton.transform);
        // Leaderboard rows: the player board's texts and emblem, the team board's texts.
        Button scoreRow = Ui("ScoreRow", prefabs).AddComponent<Button>();
        foreach (string column in new[] { "Position", "Name", "Kills", "Deaths", "Score", "Rank", "Team" })
            Text(column, scoreRow.transform);
        Emblems("Emblem", scoreRow.transform);
        Button teamRow = Ui("TeamRow", prefabs).AddComponent<Button>();
        foreach (string column in new[] { "Position", "Name", "Tag", "Member", "Members", "Kills", "Deaths", "Score" })
            Text(column, teamRow.transform);

        // Network manager, player pool and the local player; the local Controller wakes on arena entry.
        GameObject networkObject = Obj("NetworkManager");
        NetworkManager network = networkObject.AddComponent<NetworkManager>();
        network.ip = ip;
        Set(network, "port", port);
        network.currentVersion = 1;
        network.packetSendRate = 20;
        Set(network, "tickDivergenceTolerance", 10u);
        PlayerPool pool = Obj("PlayerPool", networkObject.transform).AddComponent<PlayerPool>();
        PlayerManager localPlayer = Obj("LocalPlayer", pool.transform).AddComponent<PlayerManager>();
        localPlayer.isLocal = true;
        GameObject controllerObject = Obj("Controller", localPlayer.transform, false);
        Controller controller = LocalTank(controllerObject);
        SoundsController sounds = Obj("Sounds", controllerObject.transform).AddComponent<SoundsController>();
        foreach (FieldInfo field in typeof(SoundsController).GetFields())
            field.SetValue(sounds, Obj(field.Name, sounds.transform).AddComponent<AudioSource>());
        controller.config = localPlayer;
        controller.playerSounds = sounds;
        network.playerController = controller;
        network.playerPool = pool;
        pool.localPlayerManager = localPlayer;
        pool.playerManager = playerTemplate;

        // UI root: screen switcher, its audio listener, the build label holder.
        GameObject ui = Ui("UI", null);
        ui.AddComponent<Canvas>();
        ui.AddComponent<AudioListener>();
        UIController screens = ui.AddComponent<UIController>();
        Ui("ScreenCapture", ui.transform).AddComponent<ScreenCaptureUI>();

        // Intro screen: shown by UIController.Start.
        GameObject intro = Ui("Intro", ui.transform, false);
        IntroUIController introUI = intro.AddComponent<IntroUIController>();
        introUI.introButtonGroup = Ui("Buttons", intro.transform);
        introUI.playButton = Button("Play", introUI.introButtonGroup.transform, "Play");
        introUI.quitButton = Button("Quit", introUI.introButtonGroup.transform, "Quit");
        introUI.connectButtonGroup = Ui("Connect", intro.transform, false);
        Transform connect = introUI.connectButtonGroup.transform;
        introUI.userNameField = Field("UserName", connect);
        introUI.passwordField = Field("Password", connect);
        introUI.connectButton = Button("Connect", connect, "Connect");
        introUI.goBackButton = Button("Back", connect, "Back");
        introUI.serverStatus = Text("ServerStatus", connect);
        introUI.returnMsg = Field("Message", connect);
        introUI.buildVersion = Text("Build", intro.transform);

        // Always on screen: ping and packet loss, connection and players online.
        GameObject status = Ui("Status", ui.transform);
        PingDisplay ping = Ui("Ping", status.transform).AddComponent<PingDisplay>();
        ping.pingText = ping.gameObject.AddComponent<TextMeshProUGUI>();
        PlayerCounter counter = Ui("Players", status.transform).AddComponent<PlayerCounter>();
        counter.status = counter.gameObject.AddComponent<TextMeshProUGUI>();

        // Lobby screens: the main lobby (chat, player list, team buttons), team forms, arena select.
        GameObject lobbies = Ui("Lobbies", ui.transform, false);
        GameObject lobby = Ui("Lobby", lobbies.transform, false);
        GameObject chat = Ui("Chat", lobby.transform);
        ScrollRect chatScroll = chat.AddComponent<ScrollRect>();
        Transform chatLines = Ui("Content", chat.transform).transform;
        // The line template is the panel's first child; clearing the chat keeps it.
        GameObject chatLine = Text("Line", chatLines).gameObject;
        TMP_InputField chatBox = Field("Input", chat.transform);
        LobbyPlayerList playerList = Ui("Players", lobby.transform).AddComponent<LobbyPlayerList>();
        playerList.playerPool = pool;
        playerList.playerButtonFab = playerButton;
        playerList.maxPlayerList = network.maxOnlinePlayers;
        playerList.playersOnline = Text("PlayersOnline", lobby.transform);
        playerList.emblemGreen = Color.green;
        playerList.emblemBlue = Color.blue;
        playerList.emblemPurple = new Color(0.5f, 0f, 0.5f);
        playerList.emblemRed = Color.red;
        playerList.emblemGold = new Color(1f, 0.84f, 0f);
        LobbyTeamButtons teamButtons = Ui("TeamButtons", lobby.transform).AddComponent<LobbyTeamButtons>();
        teamButtons.teamButton = Button("Team", teamButtons.transform, "Team").gameObject;
        teamButtons.createTeamButton = Button("CreateTeam", teamButtons.transform, "Create Team").gameObject;
        GameObject teamCreate = Ui("TeamCreate", lobbies.transform, false);
        GameObject team = Ui("Team", lobbies.transform, false);
        GetTeamData teamData = team.AddComponent<GetTeamData>();
        teamData.teamName = Text("Name", team.transform);
        teamData.teamStats = Text("Stats", team.transform);
        teamData.teamRoster = Text("Roster", team.transform);
        // The Team button opens the player's own team screen and its Back shows the lobby again, wired as the editor does.
        Button teamOpen = teamButtons.teamButton.GetComponent<Button>();
        teamOpen.onClick.AddListener(() => TeamDataHandler.Singleton.SetDefaultTeamId(true));
        teamOpen.onClick.AddListener(() => lobby.SetActive(false));
        teamOpen.onClick.AddListener(() => team.SetActive(true));
        BackToLobby(team, lobby, pool);
        Transform teamModes = Ui("Modes", team.transform).transform;
        string[] modes = { "Combined", "Regular", "Phoenix", "Impulse", "Lasers" };
        for (int mode = 0; mode < modes.Length; mode++)
        {
            int shown = mode;
            Button(modes[mode], teamModes, modes[mode]).onClick.AddListener(() => teamData.RequestTeamData(shown));
        }

        // The leaderboards, opened from the lobby: their filter toggles (a mode group and a period group) and Back.
        GameObject board = Ui("Leaderboard", lobbies.transform, false);
        GetHighScores scores = board.AddComponent<GetHighScores>();
        scores.highScoreEntry = scoreRow.gameObject;
        scores.dateText = Text("Header", board.transform);
        scores.scrollRect = Ui("List", board.transform).AddComponent<ScrollRect>();
        scores.highScoreEntries = Ui("Rows", scores.scrollRect.transform).transform;
        GameObject teamBoard = Ui("TeamLeaderboard", lobbies.transform, false);
        GetTeamHighScores teamScores = teamBoard.AddComponent<GetTeamHighScores>();
        teamScores.teamScreen = team;
        teamScores.highScoreEntry = teamRow.gameObject;
        teamScores.dateText = Text("Header", teamBoard.transform);
        teamScores.scrollRect = Ui("List", teamBoard.transform).AddComponent<ScrollRect>();
        teamScores.highScoreEntries = Ui("Rows", teamScores.scrollRect.transform).transform;
        string[] periods = { "All-Time", "Daily", "Weekly", "Monthly" };
        int[] days = { 0, 1, 7, 30 };
        foreach (GameObject shownBoard in new[] { board, teamBoard })
        {
            ToggleGroup modeGroup = Ui("Modes", shownBoard.transform).AddComponent<ToggleGroup>();
            ToggleGroup periodGroup = Ui("Periods", shownBoard.transform).AddComponent<ToggleGroup>();
            for (int mode = 0; mode < modes.Length; mode++)
                Filter(modes[mode], modeGroup, shownBoard == board, mode, -1);
            for (int period = 0; period < periods.Length; period++)
                Filter(periods[period], periodGroup, shownBoard == board, -1, days[period]);
            GameObject back = shownBoard;
            BackToLobby(shownBoard, lobby, pool);
            Button open = Button(shownBoard.name, lobby.transform, shownBoard == board ? "Leaderboard" : "Team Leaderboard");
            open.onClick.AddListener(() => lobby.SetActive(false));
            open.onClick.AddListener(() => back.SetActive(true));
        }
        GameObject arenaSelect = Ui("ArenaSelect", lobbies.transform, false);
        EnterGame enterGame = arenaSelect.AddComponent<EnterGame>();
        enterGame.colorButtons = Ui("Colors", arenaSelect.transform).transform;
        for (int colorId = 1; colorId <= 4; colorId++)
        {
            int joined = colorId;
            Button(ColorConversion.colorIdToString(colorId), enterGame.colorButtons, ColorConversion.colorIdToString(colorId))
                .onClick.AddListener(() => enterGame.JoinArena(joined));
        }
        // The arena list (a button per arena, made once ArenaPool has woken), the arena-select chat, Back to the lobby.
        enterGame.arenaList = Ui("Arenas", arenaSelect.transform).transform;
        GameObject arenasChat = Ui("Chat", arenaSelect.transform);
        ArenasChatManager arenasChatManager = arenasChat.AddComponent<ArenasChatManager>();
        arenasChatManager.scrollRect = arenasChat.AddComponent<ScrollRect>();
        arenasChatManager.chatPanel = Ui("Content", arenasChat.transform);
        arenasChatManager.textObject = Text("Line", arenasChatManager.chatPanel.transform).gameObject;
        arenasChatManager.chatBox = Field("Input", arenasChat.transform);
        arenasChatManager.playerMessageColor = Color.white;
        arenasChatManager.infoColor = Color.yellow;
        arenasChatManager.privateMessage = Color.cyan;
        arenasChatManager.bountyAlert = Color.red;
        BackToLobby(arenaSelect, lobby, pool);
        Button arenasOpen = Button("Arenas", lobby.transform, "Arenas");
        arenasOpen.onClick.AddListener(() => lobby.SetActive(false));
        arenasOpen.onClick.AddListener(() => arenaSelect.SetActive(true));
        // The stat sheet, opened from a leaderboard row, on an object that is always active.
        StatsBoxHandlerUI statSheet = Ui("StatSheet", ui.transform).AddComponent<StatsBoxHandlerUI>();
        statSheet.playerStatSheet = Ui("Sheet", statSheet.transform, false);
        foreach (FieldInfo field in typeof(StatsBoxHandlerUI).GetFields())
        {
            if (field.FieldType == typeof(TextMeshProUGUI))
                field.SetValue(statSheet, Text(field.Name, statSheet.playerStatSheet.transform));
            if (field.FieldType == typeof(Transform))
                field.SetValue(statSheet, Emblems(field.Name, statSheet.playerStatSheet.transform));
        }
        GameObject sheet = statSheet.playerStatSheet;
        Button("Close", sheet.transform, "Close").onClick.AddListener(() => sheet.SetActive(false));
        GameObject arenaUI = Ui("ArenaUI", ui.transform, false);
        arenaUI.AddComponent<Canvas>();

        // Options and controls panels (opened from the lobby or in game); UserPrefs and CustomInputManager fill them.
        GameObject options = Ui("Options", ui.transform, false);
        GameObject controls = Ui("Controls", ui.transform, false);

        // Scene systems the options apply at load: they wake before UserPrefs.
        EnviroManager enviro = Obj("EnviroManager").AddComponent<EnviroManager>();
        for (int i = 0; i < 6; i++)
            enviro.Quality.Settings.Qualities.Add(new EnviroQuality { name = "Quality" + i });
        GameObject tankCameraObject = Obj("TankCamera");
        TankCamera tankCamera = tankCameraObject.AddComponent<TankCamera>();
        tankCamera.tankCamera = tankCameraObject.GetComponent<Camera>();
        tankCamera.tankCamera.targetTexture = new RenderTexture { width = Screen.width, height = Screen.height };
        GameObject post = Obj("PostProcessing");
        VolumeProfile profile = new VolumeProfile();
        profile.Add<LensDistortion>();
        profile.Add<ChromaticAberration>();
        profile.Add<MotionBlur>();
        post.AddComponent<Volume>().profile = profile;
        post.AddComponent<ToggleBeautifySettings>();
        GameObject music = Obj("AudioTrackController");
        music.AddComponent<AudioTrackController>();
        for (int i = 1; i <= 3; i++)
            Obj("Track" + i, music.transform).AddComponent<AudioSource>().loop = true;

        UserPrefs prefs = Obj("UserPrefs").AddComponent<UserPrefs>();
        prefs.version = 1;
        prefs.tankCamera = tankCamera.tankCamera;
        prefs.optionsPanel = options;
        prefs.keyCodesPanel = controls;
        foreach (FieldInfo field in typeof(UserPrefs).GetFields())
        {
            if (field.FieldType == typeof(Toggle))
                field.SetValue(prefs, Ui(field.Name, options.transform).AddComponent<Toggle>());
            if (field.FieldType == typeof(Slider))
            {
                Slider slider = Ui(field.Name, options.transform).AddComponent<Slider>();
                // Ranges hold the values the options take: seconds, sensitivities and UI scale, quality steps, else 0..1.
                slider.maxValue = field.Name == "shotCounterResetTimer" ? 30f : field.Name == "textureQuality" ? 2f
                    : field.Name == "volumetricQuality" ? 3f : field.Name.Contains("Sens") || field.Name == "inGameUIScale" ? 2f : 1f;
                field.SetValue(prefs, slider);
            }
        }
        prefs.screenResolution = Ui("screenResolution", options.transform).AddComponent<TMP_Dropdown>();
        prefs.screenResolution.captionText = Text("Label", prefs.screenResolution.transform);
        prefs.screenResolution.gameObject.AddComponent<GetResolutions>();
        OtherSlidersVals sliderLabels = options.AddComponent<OtherSlidersVals>();
        sliderLabels.shotCounterSlider = prefs.shotCounterResetTimer;
        sliderLabels.shotCounterSliderText = Text("shotCounterResetTimerValue", options.transform);
        options.AddComponent<OptionsUI>().volumetricQuality = prefs.volumetricQuality;
        VideoUI video = options.AddComponent<VideoUI>();
        video.videoUI = (RectTransform)options.transform;
        video.borderBox = Ui("Border", options.transform).AddComponent<Image>();
        video.settingsColor = Color.white;
        video.inGameColor = Color.black;
        video.statusText = Text("Status", options.transform);
        // The buttons call UserPrefs, as the editor wires them; X (in game only) and Back close the panel.
        Button optionsClose = Button("X", options.transform, "x");
        optionsClose.onClick.AddListener(prefs.ToggleOff);
        video.x = optionsClose.gameObject;
        Button("Save", options.transform, "Save").onClick.AddListener(() => prefs.Save(false));
        Button("Reset", options.transform, "Reset").onClick.AddListener(() => prefs.Reset(true));
        Button("Defaults", options.transform, "Defaults").onClick.AddListener(() => prefs.Reset(false));
        Button("Back", options.transform, "Back").onClick.AddListener(() => options.SetActive(false));
        Button("Options", lobby.transform, "Options").onClick.AddListener(() => options.SetActive(true));

        // Key binding fields: a focused field takes the next key pressed; the placeholders show the saved bindings.
        CustomInputManager input = Obj("CustomInputManager").AddComponent<CustomInputManager>();
        input.version = 1;
        KeyBinderUI binder = controls.AddComponent<KeyBinderUI>();
        binder.keyCodesPanel = (RectTransform)controls.transform;
        binder.borderBox = Ui("Border", controls.transform).AddComponent<Image>();
        binder.settingsColor = Color.white;
        binder.inGameColor = Color.black;
        binder.statusText = Text("Status", controls.transform);
        foreach (FieldInfo field in typeof(CustomInputManager).GetFields())
            if (field.FieldType == typeof(TMP_InputField))
            {
                TMP_InputField binding = Field(field.Name.Substring("input".Length), controls.transform);
                binding.placeholder = Text("Placeholder", binding.transform);
                KeyCodeToString capture = binding.gameObject.AddComponent<KeyCodeToString>();
                binding.onSelect.AddListener(text => capture.ClearKeyCode());
                binding.onDeselect.AddListener(text => capture.RestorePlaceHolder());
                field.SetValue(input, binding);
            }
        Button controlsClose = Button("X", controls.transform, "x");
        controlsClose.onClick.AddListener(prefs.ToggleOff);
        binder.closeButton = controlsClose.gameObject;
        Button("Save", controls.transform, "Save").onClick.AddListener(input.Save);
        Button("Reset", controls.transform, "Reset").onClick.AddListener(() => input.Reset(true));
        Button("Back", controls.transform, "Back").onClick.AddListener(() => controls.SetActive(false));
        Button("Controls", lobby.transform, "Controls").onClick.AddListener(() => controls.SetActive(true));

        LobbyChatManager lobbyChat = Obj("LobbyChatManager").AddComponent<LobbyChatManager>();
        lobbyChat.chatPanel = chatLines.gameObject;
        lobbyChat.textObject = chatLine;
        lobbyChat.chatBox = chatBox;
        lobbyChat.scrollRect = chatScroll;
        lobbyChat.playerMessageColor = Color.white;
        lobbyChat.infoColor = Color.yellow;
        lobbyChat.privateMessage = Color.cyan;
        lobbyChat.bountyAlert = Color.red;

        Obj("DataCache").AddComponent<DataCache>();
        Obj("TeamDataHandler").AddComponent<TeamDataHandler>();
        Obj("ProfanityController").AddComponent<ProfanityController>();

        // Event weapon values are read from the shot prefabs at Start; the pooled shots would sit under the w_ parents.
        EventsController events = Obj("EventsController").AddComponent<EventsController>();
        events.m_forceMissileFab = Obj("ForceMissile", prefabs).AddComponent<ShotBehavior>().gameObject;
        events.m_phoenixMissileFab = Obj("PhoenixMissile", prefabs).AddComponent<ShotBehavior>().gameObject;
        events.m_PK4Fab = Obj("PK4Laser", prefabs).AddComponent<ShotBehavior>().gameObject;
        events.w_impulseMissiles = Obj("ImpulseMissiles", events.transform);
        events.w_phoenixMissiles = Obj("PhoenixMissiles", events.transform);
        events.w_PK4Lasers = Obj("PK4Lasers", events.transform);

        // Arena side, as far as leaving a game on logout reaches it.
        Obj("ArenaPool").AddComponent<ArenaPool>();
        Obj("Distances").AddComponent<Distances>();
        Mines(prefabs);

        Obj("EventSystem").AddComponent<EventSystem>();

        screens.introScreen = intro;
        screens.lobbyScreens = lobbies;
        screens.lobbyScreen = lobby;
        screens.teamCreateForm = teamCreate;
        screens.teamScreen = team;
        screens.arenaSelectScreen = arenaSelect;
        screens.arenaUI = arenaUI;
        screens.playerController = controllerObject;
        screens.lobbyCamera = Obj("LobbyCamera");
        screens.lobbyCamera.AddComponent<Camera>();
        GameObject arenaLayout = Arena(network, screens, prefabs);

        Engine.Wake();
        ArenaCopies(arenaLayout);
        PracticeBots(ArenaPool.Singleton);

        // A button per arena, in ArenaPool's order, that moves the player to the arena's lobby.
        foreach (int arenaId in ArenaPool.Singleton.arenaLocationIds)
            Button("Arena" + arenaId, enterGame.arenaList, ArenaPool.Singleton.arenaData[arenaId].name)
                .onClick.AddListener(() => pool.UpdateClientLocation(arenaId + 10));
    }

    // A lobby screen's Back, wired as the editor does: the screen off, the lobby on, the player back at location 1.
    static void BackToLobby(GameObject screen, GameObject lobby, PlayerPool pool)
    {
        Button back = Button("Back", screen.transform, "Back");
        back.onClick.AddListener(() => screen.SetActive(false));
        back.onClick.AddListener(() => lobby.SetActive(true));
        back.onClick.AddListener(() => pool.UpdateClientLocation(1));
    }

    // An emblem holder: child 0 is no emblem, children 1 to 5 the tiers, tinted by the code.
    static Transform Emblems(string name, Transform parent)
    {
        Transform emblems = Ui(name, parent).transform;
        Ui("None", emblems);
        for (int i = 1; i <= 5; i++)
            Ui("Emblem" + i, emblems).AddComponent<Image>();
        return emblems;
    }

    // A leaderboard filter toggle in its group, with the mode or period it sets (-1 for the other); the first of each
    // group starts on.
    static void Filter(string name, ToggleGroup group, bool players, int mode, int period)
    {
        Toggle toggle = Ui(name, group.transform).AddComponent<Toggle>();
        toggle.group = group;
        toggle.isOn = group.transform.childCount == 1;
        if (players)
        {
            HighScoresUpdate filter = toggle.gameObject.AddComponent<HighScoresUpdate>();
            filter.gameMode = mode;
            filter.period = period;
        }
        else
        {
            TeamHighScoresUpdate filter = toggle.gameObject.AddComponent<TeamHighScoresUpdate>();
            filter.gameMode = mode;
            filter.period = period;
        }
    }

    static GameObject Obj(string name, Transform parent = null, bool active = true)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    static GameObject Ui(string name, Transform parent, bool active = true)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        go.SetActive(active);
        go.layer = 5;
        return go;
    }

    static TextMeshProUGUI Text(string name, Transform parent, string text = "")
    {
        TextMeshProUGUI label = Ui(name, parent).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    // The label sits on the button's own object.
    static Button Button(string name, Transform parent, string label)
    {
        Button button = Ui(name, parent).AddComponent<Button>();
        button.gameObject.AddComponent<TextMeshProUGUI>().text = label;
        return button;
    }

    static TMP_InputField Field(string name, Transform parent) => Ui(name, parent).AddComponent<TMP_InputField>();

    // A private serialized field, as the inspector sets it.
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
}
