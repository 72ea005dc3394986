/*
 * Loads player settings from settings.json in the persistent data folder at startup, mirrors them
 * into the options-panel widgets, and applies them to the screen, audio, post-processing, sky,
 * grass and camera systems. userOptions holds the settings last loaded or saved. Read copies it
 * into the widgets, Save builds a fresh object from the widgets (or from defaults), writes it and
 * then calls Load and Read, and Load applies userOptions to the engine. Update and ToggleOff show
 * and hide the options and controls panels while the local player is in game.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Enviro;
using Beautify.Universal;
using SymmetryBreakStudio.TastyGrassShader;

public class UserPrefs : MonoBehaviour
{
    /// <summary>
    /// Set through the Singleton setter in Awake; a later component that tries to register is
    /// destroyed.
    /// </summary>
    private static UserPrefs _singleton;
    public Camera tankCamera;
    /// <summary>
    /// Settings schema number; a saved file whose Version differs is discarded on startup and
    /// replaced by defaults, so raising this value resets every player's settings.
    /// </summary>
    public int version;
    public UserPrefsObject userOptions;
    /// <summary>
    /// Holds the live options while Reset(false) borrows userOptions to show defaults, so they can
    /// be put back afterwards.
    /// </summary>
    private UserPrefsObject userOptionsCache;
    /// <summary>
    /// Full path of settings.json, set in Awake; Save writes to this path, so Save depends on Awake
    /// having run first.
    /// </summary>
    private String SettingsPath;

    // OptionsMenu
    public GameObject optionsPanel;
    public GameObject keyCodesPanel;
    public Toggle toggleAutoPackMulti;
    public Toggle toggleChatFlagDrop;
    public Toggle toggleChatModuleToggle;
    public Toggle toggleChatPlayerToggle;
    public Toggle toggleChatProfanityFilter;
    public Toggle toggleGameTips;
    public Slider shotCounterResetTimer;
    public Toggle toggleTargetElevation;
    public Toggle toggleStickyThrottle;
    public Slider jsDeadZone;
    public Slider jsDeadZoneTurning;
    public Toggle toggleJoystickTurning;
    public Toggle toggleThrottleZeroClamp;
    public Slider aimingDeadZone;
    public Slider precAimSensJackal;
    public Slider maxAimSensLite;
    public Slider precAimSensLite;
    public Slider precAimSensPhantom;
    public Slider precAimSensMammoth;
    public Toggle precAimAlwaysOn;
    public Toggle toggleJoystickAiming;
    public Toggle togglePrecisionTurning;
    public Toggle toggleControllerRawInput;
    public Toggle toggleFullScreen;
    public TMP_Dropdown screenResolution;
    public Toggle toggleVSync;
    public Slider masterVolume;
    public Slider weatherVolume;
    public Slider musicVolume;
    public Toggle toggleAmbientOcclusion;
    public Toggle toggleBarrelCam;
    public Toggle toggleCloudShadows;
    public Toggle toggleDepthOfField;
    public Toggle toggleGrass;
    public Toggle toggleMotionBlur;
    public Toggle toggleSunShafts;
    public Slider cameraSmoothing;
    public Slider inGameUIScale;
    public Slider textureQuality;
    public Slider volumetricQuality;
    /// <summary>
    /// Tracks whether the options panel is shown; Update flips this flag on each press rather than
    /// reading the panel's active state.
    /// </summary>
    public Boolean lastUIStatus = false;
    /// <summary>
    /// Same as lastUIStatus, but for the controls panel.
    /// </summary>
    public Boolean lastUIStatusControls = false;

    public static UserPrefs Singleton
    {
        get => _singleton;

        // The first assignment wins, and assigning the same instance again does nothing. Any other
        // instance has its UserPrefs component destroyed, not its GameObject.
        private set
        {
            if (_singleton == null)
            {
                _singleton = value;
            }
            else if (_singleton != value)
            {
                Debug.Log($"{nameof(UserPrefs)} instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    /// <summary>
    /// A readable file with a matching version is shown in the widgets and applied without resizing
    /// the tank camera's render target. A missing file, unparsable text or a version mismatch all
    /// fall through to Reset, which writes defaults over the file.
    /// </summary>
    private void Awake()
    {
        Singleton = this;
        SettingsPath = Application.persistentDataPath + "/" + "settings.json";

        if (System.IO.File.Exists(SettingsPath))
        {
            string data = System.IO.File.ReadAllText(SettingsPath);
            // JsonUtility fills only the fields present in the text, so a file missing some fields
            // still loads, with those fields at the defaults the constructor leaves. Text that is
            // no JSON throws and is treated as unreadable.
            try
            {
                userOptions = JsonUtility.FromJson<UserPrefsObject>(data);
            }
            catch (ArgumentException)
            {
                userOptions = null;
            }

            if (userOptions != null)
            {
                // ensure the saved version matches the current one
                if (userOptions.Version == version)
                {
                    // Read runs before Load so the widgets already hold the file's values when
                    // Load applies them.
                    Read();
                    Load(false);
                } else
                {
                    Reset();
                }
        
            } else
            {
                Reset();
            }
        }
        else
        {
            Reset();
        }
    }

    /// <summary>
    /// Polled every frame. All three key checks go through
    /// NetworkManager.Singleton.playerController, so the network manager and its player controller
    /// must exist. ShowOptions and ShowControls each flip their own panel independently, so both
    /// panels can be open at once.
    /// </summary>
    public void Update()
    {
        // open the game options panel
        if (Input.GetButtonDown("ShowOptions") && NetworkManager.Singleton.playerController.config.info.isInGame)
        {
            lastUIStatus = !lastUIStatus;
            optionsPanel.SetActive(lastUIStatus);
        }

        // open the controls panel
        if (Input.GetButtonDown("ShowControls") && NetworkManager.Singleton.playerController.config.info.isInGame)
        {
            lastUIStatusControls = !lastUIStatusControls;
            keyCodesPanel.SetActive(lastUIStatusControls);
        }

        // close all open panels
        if (Input.GetKeyDown(KeyCode.Escape) && NetworkManager.Singleton.playerController.config.info.isInGame)
        {
            // Escape only closes panels; it never opens them.
            if (lastUIStatus)
            {
                lastUIStatus = false;
                optionsPanel.SetActive(lastUIStatus);
            }

            if (lastUIStatusControls)
            {
                lastUIStatusControls = false;
                keyCodesPanel.SetActive(lastUIStatus);
            }
        }
    }

    /// <summary>
    /// Closes both panels and clears both flags, so the next show press in Update opens them rather
    /// than closing them.
    /// </summary>
    public void ToggleOff()
    {
        lastUIStatus = false;
        optionsPanel.SetActive(lastUIStatus);
        lastUIStatusControls = false;
        keyCodesPanel.SetActive(lastUIStatusControls);
    }

    /// <summary>
    /// With overwrite true (the default), defaults replace userOptions and are written to disk
    /// through Save(true), which also applies and displays them. With overwrite false, the widgets
    /// show the defaults but userOptions is restored from the cache, so nothing is applied or saved
    /// until Save(false) copies in what the widgets then hold.
    /// </summary>
    public void Reset(Boolean overwrite = true)
    {
        userOptionsCache = userOptions;
        // Built with the current version, so a file saved from this object passes the version
        // check in Awake.
        userOptions = new UserPrefsObject(version);

        if (overwrite)
        {
            Save(overwrite);
        } else
        {
            Read();
            userOptions = userOptionsCache;
        }
        
    }

    /// <summary>
    /// Copies every stored option into its widget and changes no engine setting. The
    /// screenResolution dropdown is not set here, so it keeps whatever entry it already has.
    /// </summary>
    public void Read()
    {
        toggleAutoPackMulti.isOn = userOptions.AutoAddPackMulti;
        toggleChatFlagDrop.isOn = userOptions.ChatFlagDrops;
        toggleChatModuleToggle.isOn = userOptions.ChatModuleToggles;
        toggleChatPlayerToggle.isOn = userOptions.ChatPlayerToggle;
        toggleChatProfanityFilter.isOn = userOptions.ChatProfanityFilter;
        toggleGameTips.isOn = userOptions.GameTips;
        shotCounterResetTimer.value = userOptions.ShotCounterResetTimer;
        toggleTargetElevation.isOn = userOptions.TargetElevationToggle;
        toggleStickyThrottle.isOn = userOptions.StickyThrottle;
        jsDeadZone.value = userOptions.JoystickDeadZone;
        jsDeadZoneTurning.value = userOptions.JoystickDeadZoneTurning;
        toggleJoystickTurning.isOn = userOptions.JoystickTurning;
        togglePrecisionTurning.isOn = userOptions.PrecisionTurning;
        toggleThrottleZeroClamp.isOn = userOptions.ThrottleZeroClamp;
        aimingDeadZone.value = userOptions.AimingDeadZone;
        precAimSensJackal.value = userOptions.PrecAimSensJackal;
        maxAimSensLite.value = userOptions.MaxAimSensLite;
        precAimSensLite.value = userOptions.PrecAimSensLite;
        precAimSensPhantom.value = userOptions.PrecAimSensPhantom;
        precAimSensMammoth.value = userOptions.PrecAimSensMammoth;
        precAimAlwaysOn.isOn = userOptions.PrecAimAlwaysOn;
        toggleJoystickAiming.isOn = userOptions.JoystickAiming;
        toggleControllerRawInput.isOn = userOptions.ControllerRawInput;
        toggleFullScreen.isOn = userOptions.FullScreen;
        toggleVSync.isOn = userOptions.VSync;
        masterVolume.value = userOptions.MasterVolume;
        weatherVolume.value = userOptions.WeatherVolume;
        musicVolume.value = userOptions.MusicVolume;
        toggleAmbientOcclusion.isOn = userOptions.AmbientOcclusion;
        toggleBarrelCam.isOn = userOptions.BarrelCam;
        toggleCloudShadows.isOn = userOptions.CloudShadows;
        toggleDepthOfField.isOn = userOptions.DepthOfField;
        toggleGrass.isOn = userOptions.GrassEnabled;
        toggleMotionBlur.isOn = userOptions.MotionBlur;
        toggleSunShafts.isOn = userOptions.SunShafts;
        cameraSmoothing.value = userOptions.CameraSmoothing;
        inGameUIScale.value = userOptions.InGameUIScale;
        textureQuality.value = userOptions.TextureQuality;
        volumetricQuality.value = userOptions.VolumetricQuality;
    }

    /// <summary>
    /// Builds a new settings object: with useDefaults true it keeps the constructor's values, and
    /// with false it copies each widget's value. The result is validated, serialised with
    /// JsonUtility, written over settings.json and made the live userOptions. Load(true) then
    /// applies it, which also resizes the tank camera's render target when one exists. Finally,
    /// Read pushes the values back to every widget.
    /// </summary>
    public void Save(Boolean useDefaults)
    {
        UserPrefsObject data = new UserPrefsObject(version);

        if (!useDefaults)
        {
            data.AutoAddPackMulti = toggleAutoPackMulti.isOn;
            data.ChatFlagDrops = toggleChatFlagDrop.isOn;
            data.ChatModuleToggles = toggleChatModuleToggle.isOn;
            data.ChatPlayerToggle = toggleChatPlayerToggle.isOn;
            data.ChatProfanityFilter = toggleChatProfanityFilter.isOn;
            data.GameTips = toggleGameTips.isOn;
            data.ShotCounterResetTimer = shotCounterResetTimer.value;
            data.TargetElevationToggle = toggleTargetElevation.isOn;
            data.StickyThrottle = toggleStickyThrottle.isOn;
            data.JoystickDeadZone = jsDeadZone.value;
            data.JoystickDeadZoneTurning = jsDeadZoneTurning.value;
            data.JoystickTurning = toggleJoystickTurning.isOn;
            data.PrecisionTurning = togglePrecisionTurning.isOn;
            data.ThrottleZeroClamp = toggleThrottleZeroClamp.isOn;
            data.AimingDeadZone = aimingDeadZone.value;
            data.PrecAimSensJackal = precAimSensJackal.value;
            data.MaxAimSensLite = maxAimSensLite.value;
            data.JoystickAiming = toggleJoystickAiming.isOn;
            data.PrecAimSensLite = precAimSensLite.value;
            data.PrecAimSensPhantom = precAimSensPhantom.value;
            data.PrecAimSensMammoth = precAimSensMammoth.value;
            data.PrecAimAlwaysOn = precAimAlwaysOn.isOn;
            data.ControllerRawInput = toggleControllerRawInput.isOn;
            data.FullScreen = toggleFullScreen.isOn;
            // Dropdown entries must read "width x height", e.g. "1920 x 1080" gives 1920 and 1080;
            // any other text throws on parse and nothing is saved. Empty until the options panel
            // first opens (GetResolutions fills it), then the saved size is kept.
            string[] dims = screenResolution.options.Count == 0 ? new[] { userOptions.ScreenWidth.ToString(), userOptions.ScreenHeight.ToString() }
                : screenResolution.options[screenResolution.value].text.Split('x');
            data.ScreenWidth = int.Parse(dims[0].Trim());
            data.ScreenHeight = int.Parse(dims[1].Trim());
            data.VSync = toggleVSync.isOn;
            data.MasterVolume = masterVolume.value;
            data.WeatherVolume = weatherVolume.value;
            data.MusicVolume = musicVolume.value;
            data.AmbientOcclusion = toggleAmbientOcclusion.isOn;
            data.BarrelCam = toggleBarrelCam.isOn;
            data.CloudShadows = toggleCloudShadows.isOn;
            data.DepthOfField = toggleDepthOfField.isOn;
            data.GrassEnabled = toggleGrass.isOn;
            data.MotionBlur = toggleMotionBlur.isOn;
            data.SunShafts = toggleSunShafts.isOn;
            data.CameraSmoothing = cameraSmoothing.value;
            data.InGameUIScale = inGameUIScale.value;
            // Slider values are floats and the cast truncates them, so a slider value of 1.9 is
            // stored as 1.
            data.TextureQuality = (int)textureQuality.value;
            data.VolumetricQuality = (int)volumetricQuality.value;
        }

        // Validate runs before writing, so the object on disk and the one kept in userOptions are
        // the validated one.
        data.Validate();
        string userPrefs = JsonUtility.ToJson(data);

        System.IO.File.WriteAllText(SettingsPath, userPrefs);

        userOptions = data;
        // Load sets most widgets itself, but not the fullscreen toggle, the three volume sliders
        // or the texture-quality slider. The Read call after it brings every widget in line with
        // the saved data.
        Load(true);
        Read();
    }

    /// <summary>
    /// Applies userOptions to the engine and sets the matching widgets from it. It reads only
    /// userOptions, not the widgets, so widget edits take effect only after Save copies them in.
    /// EnviroManager.instance, BeautifySettings.settings, AudioTrackController.Singleton and
    /// ToggleBeautifySettings.Singleton must exist when this runs. TankCamera, ArenaUI and
    /// CameraFollower are skipped when absent.
    /// </summary>
    public void Load(bool setRenderSize = false)
    {
        // Validate runs first, so every value read below comes from the validated object.
        userOptions.Validate();

        // graphics / display options
        int ScreenWidth = userOptions.FullScreen ? Screen.currentResolution.width : userOptions.ScreenWidth;
        int ScreenHeight = userOptions.FullScreen ? Screen.currentResolution.height : userOptions.ScreenHeight;
        Screen.SetResolution(ScreenWidth, ScreenHeight, userOptions.FullScreen);
        // Reset from Awake comes here too, when the tank camera may not be awake yet.
        if (setRenderSize && TankCamera.Singleton != null)
        {
            TankCamera.Singleton.SetRenderSize();
        }

        toggleAmbientOcclusion.isOn = userOptions.AmbientOcclusion;

        toggleAutoPackMulti.isOn = userOptions.AutoAddPackMulti;
        toggleChatFlagDrop.isOn = userOptions.ChatFlagDrops;
        toggleChatModuleToggle.isOn = userOptions.ChatModuleToggles;
        toggleChatPlayerToggle.isOn = userOptions.ChatPlayerToggle;
        toggleChatProfanityFilter.isOn = userOptions.ChatProfanityFilter;
        toggleGameTips.isOn = userOptions.GameTips;
        shotCounterResetTimer.value = userOptions.ShotCounterResetTimer;
        toggleTargetElevation.isOn = userOptions.TargetElevationToggle;

        toggleStickyThrottle.isOn = userOptions.StickyThrottle;
        jsDeadZone.value = userOptions.JoystickDeadZone;
        jsDeadZoneTurning.value = userOptions.JoystickDeadZoneTurning;
        toggleJoystickTurning.isOn = userOptions.JoystickTurning;
        togglePrecisionTurning.isOn = userOptions.PrecisionTurning;
        toggleThrottleZeroClamp.isOn = userOptions.ThrottleZeroClamp;

        aimingDeadZone.value = userOptions.AimingDeadZone;
        precAimSensJackal.value = userOptions.PrecAimSensJackal;
        maxAimSensLite.value = userOptions.MaxAimSensLite;
        precAimSensLite.value = userOptions.PrecAimSensLite;
        precAimSensPhantom.value = userOptions.PrecAimSensPhantom;
        precAimSensMammoth.value = userOptions.PrecAimSensMammoth;
        precAimAlwaysOn.isOn = userOptions.PrecAimAlwaysOn;
        toggleControllerRawInput.isOn = userOptions.ControllerRawInput;
        toggleJoystickAiming.isOn = userOptions.JoystickAiming;

        toggleCloudShadows.isOn = userOptions.CloudShadows;
        // The Enviro cloud-shadow setting is taken from the toggle just set, so the toggle and the
        // engine agree.
        EnviroManager.instance.VolumetricClouds.settingsGlobal.cloudShadows = toggleCloudShadows.isOn;

        BeautifySettings.settings.depthOfField.Override(userOptions.DepthOfField);
        toggleDepthOfField.isOn = userOptions.DepthOfField;

        // audio options
        AudioListener.volume = userOptions.MasterVolume;
        AudioTrackController.Singleton.AdjustVolume(1f);

        // TextureQuality 2 gives mipmap limit 0 (full-size textures). TextureQuality 1 drops one
        // mip level (half width and height), and 0 drops two (a quarter).
        QualitySettings.globalTextureMipmapLimit = 2 - userOptions.TextureQuality;
        var enviroQualitySettings = EnviroManager.instance.Quality.Settings.Qualities;
        // Slider values 0 to 3 each pick a fixed entry of the Enviro quality list, and any other
        // value leaves defaultQuality as it was. Case 0 needs the list to hold at least six
        // entries.
        switch (userOptions.VolumetricQuality)
        {
            case 0:
                EnviroManager.instance.Quality.Settings.defaultQuality = enviroQualitySettings[5];
                break;
            case 1:
                EnviroManager.instance.Quality.Settings.defaultQuality = enviroQualitySettings[0];
                break;
            case 2:
                EnviroManager.instance.Quality.Settings.defaultQuality = enviroQualitySettings[2];
                break;
            case 3:
                EnviroManager.instance.Quality.Settings.defaultQuality = enviroQualitySettings[3];
                break;
        }
        volumetricQuality.value = userOptions.VolumetricQuality;

        inGameUIScale.value = userOptions.InGameUIScale;
        // When ArenaUI does not exist, the scale is only recorded in the slider.
        if (ArenaUI.Singleton != null)
        {
            ArenaUI.Singleton.SetScale(inGameUIScale.value);
        }

        toggleBarrelCam.isOn = userOptions.BarrelCam;
        _SetBarrelCam(toggleBarrelCam.isOn);
        
        toggleGrass.isOn = userOptions.GrassEnabled;
        SetGrass(toggleGrass.isOn);

        toggleMotionBlur.isOn = userOptions.MotionBlur;
        ToggleBeautifySettings.Singleton.ToggleMotionBlur(toggleMotionBlur.isOn);

        toggleSunShafts.isOn = userOptions.SunShafts;
        // Turning sun shafts on sets the flare intensity to 0.13; turning them off sets it to 0.
        BeautifySettings.settings.sunFlaresIntensity.value = toggleSunShafts.isOn ? 0.13f : 0f;

        toggleVSync.isOn = userOptions.VSync;
        // vSyncCount 1 waits for every vertical blank; 0 turns VSync off.
        QualitySettings.vSyncCount = toggleVSync.isOn ? 1 : 0;

        cameraSmoothing.value = userOptions.CameraSmoothing;
        if (CameraFollower.Singleton != null)
        {
            // Higher smoothing gives a smaller factor: smoothing 0 gives 1, 0.4 gives 1 - 0.3 =
            // 0.7, and 1 gives 0.25.
            CameraFollower.Singleton.smoothingFactor = 1f - 0.75f * cameraSmoothing.value;
        }
    }

    /// <summary>
    /// Turning the barrel cam on sets the vignette outer ring to 0.75 and the inner ring to 0.756;
    /// turning it off sets both to 0. ToggleBeautifySettings is then told to switch its own
    /// barrel-cam effects.
    /// </summary>
    private void _SetBarrelCam(bool toggle)
    {
        BeautifySettings.settings.vignettingOuterRing.value = toggle ? 0.75f : 0f;
        BeautifySettings.settings.vignettingInnerRing.value = toggle ? 0.756f : 0f;
        ToggleBeautifySettings.Singleton.ToggleBarrelCamFx(toggle);
    }

    /// <summary>
    /// Enables or disables the terrain grass component and the local tank's grass collider
    /// together. Nothing changes when there is no PlayerPool or the local player is not in game;
    /// the toggle's value is still kept in the settings.
    /// </summary>
    public void SetGrass(bool toggle)
    {
        // check for the local player being unavailable for whatever reason
        if (PlayerPool.Singleton != null && PlayerPool.Singleton.localPlayerManager.info.isInGame)
        {
            // only run if the grass array isnt empty
            Transform grassArray = ArenaPool.Singleton.currentArena.GetChild(7).GetChild(0);
            TgsForUnityTerrain grassObj = grassArray.GetComponent<TgsForUnityTerrain>();
            if (grassObj != null)
            {
                grassObj.enabled = toggle;
                // The collider is searched for among the local tank's children; if none is found,
                // only the terrain component changes.
                TgsCollider grassCollider = PlayerPool.Singleton.localPlayerManager.tankObject.GetComponentInChildren<TgsCollider>();
                if (grassCollider != null)
                {
                    grassCollider.enabled = toggle;
                }
            }
        }
    }
}
