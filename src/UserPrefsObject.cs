using UnityEngine;

/// <summary>
/// The player's options as saved in settings.json; public fields because JsonUtility maps them by
/// name. The constructor fills the defaults, Validate keeps the values in the ranges the readers
/// expect.
/// </summary>
[System.Serializable]
public class UserPrefsObject
{
    public int Version; // compared with UserPrefs.version; a mismatch resets the file

    // Chat and game
    public bool AutoAddPackMulti;
    public bool ChatFlagDrops;
    public bool ChatModuleToggles;
    public bool ChatPlayerToggle;
    public bool ChatProfanityFilter;
    public bool GameTips;
    public float ShotCounterResetTimer; // seconds without a hit before the shot counter resets
    public bool TargetElevationToggle;

    // Controls
    public bool StickyThrottle;
    public float JoystickDeadZone;
    public float JoystickDeadZoneTurning;
    public bool JoystickTurning;
    public bool PrecisionTurning;
    public bool ThrottleZeroClamp;
    public float AimingDeadZone;
    public float PrecAimSensJackal;
    public float MaxAimSensLite;
    public float PrecAimSensLite;
    public float PrecAimSensPhantom;
    public float PrecAimSensMammoth;
    public bool PrecAimAlwaysOn;
    public bool JoystickAiming;
    public bool ControllerRawInput;

    // Display
    public bool FullScreen;
    public int ScreenWidth;
    public int ScreenHeight;
    public bool VSync;

    // Audio
    public float MasterVolume;
    public float WeatherVolume;
    public float MusicVolume;

    // Graphics
    public bool AmbientOcclusion;
    public bool BarrelCam;
    public bool CloudShadows;
    public bool DepthOfField;
    public bool GrassEnabled;
    public bool MotionBlur;
    public bool SunShafts;
    public float CameraSmoothing;
    public float InGameUIScale;
    public int TextureQuality; // 0..2, 2 is full size
    public int VolumetricQuality; // 0..3, the Enviro preset switch in UserPrefs.Load

    /// <summary>
    /// Defaults: every feature and effect on, the alternative input modes off, sensitivities at
    /// the values the aiming code falls back to, the display's own resolution.
    /// </summary>
    public UserPrefsObject(int version)
    {
        Version = version;

        AutoAddPackMulti = true;
        ChatFlagDrops = true;
        ChatModuleToggles = true;
        ChatPlayerToggle = true;
        ChatProfanityFilter = true;
        GameTips = true;
        ShotCounterResetTimer = 5f;
        TargetElevationToggle = false;

        StickyThrottle = false;
        JoystickDeadZone = 0.2f;
        JoystickDeadZoneTurning = 0.2f;
        JoystickTurning = false;
        PrecisionTurning = true;
        ThrottleZeroClamp = false;
        AimingDeadZone = 0.2f;
        // TurretController uses 0.1 for precision aiming and 1 for the Lite's aim when no
        // per-tank value applies.
        PrecAimSensJackal = 0.1f;
        MaxAimSensLite = 1f;
        PrecAimSensLite = 0.1f;
        PrecAimSensPhantom = 0.1f;
        PrecAimSensMammoth = 0.1f;
        PrecAimAlwaysOn = false;
        JoystickAiming = false;
        ControllerRawInput = false;

        FullScreen = true;
        ScreenWidth = Screen.currentResolution.width;
        ScreenHeight = Screen.currentResolution.height;
        VSync = true;

        MasterVolume = 1f;
        WeatherVolume = 1f;
        MusicVolume = 1f;

        AmbientOcclusion = true;
        BarrelCam = true;
        CloudShadows = true;
        DepthOfField = true;
        GrassEnabled = true;
        MotionBlur = true;
        SunShafts = true;
        // UserPrefs.Load turns 1 into a follow factor of 0.25, CameraFollower's own default.
        CameraSmoothing = 1f;
        InGameUIScale = 1f;
        TextureQuality = 2;
        VolumetricQuality = 3;
    }

    /// <summary>
    /// Clamps the values whose range the code fixes: volumes, stick dead zones and camera
    /// smoothing to 0..1, the quality steps to the cases UserPrefs.Load handles.
    /// </summary>
    public void Validate()
    {
        MasterVolume = Mathf.Clamp01(MasterVolume);
        WeatherVolume = Mathf.Clamp01(WeatherVolume);
        MusicVolume = Mathf.Clamp01(MusicVolume);
        JoystickDeadZone = Mathf.Clamp01(JoystickDeadZone);
        JoystickDeadZoneTurning = Mathf.Clamp01(JoystickDeadZoneTurning);
        AimingDeadZone = Mathf.Clamp01(AimingDeadZone);
        CameraSmoothing = Mathf.Clamp01(CameraSmoothing);
        TextureQuality = Mathf.Clamp(TextureQuality, 0, 2);
        VolumetricQuality = Mathf.Clamp(VolumetricQuality, 0, 3);
    }
}
