#pragma warning disable
using System.Collections.Generic;
using UnityEngine;
public class StatSheetInfo
{
    public static StatSheetInfo CreateFromJSON(string json) => null;
    public int score_regular, score_phoenix, score_force, score_lasers, score_jackal, score_lite, score_cham, score_mammoth;
    public int kills_regular, kills_phoenix, kills_force, kills_lasers, kills_jackal, kills_lite, kills_cham, kills_mammoth;
    public int deaths_regular, deaths_phoenix, deaths_force, deaths_lasers, deaths_jackal, deaths_lite, deaths_cham, deaths_mammoth, deaths_falling;
    public int flag_captures, flags_lost, recon_captures, kills_drone, kills_recon_gun, guns_replaced, mine_sweeps, impulse_air_shots, phx_kill_assists, reznet_kills;
    public int max_bounty, max_bounty_received;
    public int pack1_fired, pack2_fired, pack4_fired, lancer_fired, ion_fired, battery_fired, deact_fired, flash_fired, impulse_fired, phoenix_fired, scorpion_fired, ap_fired;
    public int pack1_hit, pack2_hit, pack4_hit, lancer_hit, ion_hit, battery_hit, deact_hit, flash_hit, impulse_hit, phoenix_hit, scorpion_hit, ap_hit;
    public int deact_mine_dropped, impulse_mine_dropped, prox_dropped, detno_dropped, deact_mine_hit, impulse_mine_hit, prox_hit;
    public int team_id; public string team_name; public string user_name;
}
[System.Serializable]
public class UserPrefsObject
{
    public UserPrefsObject(int version) { }
    public int Version;
    public void Validate() { }
    public bool AmbientOcclusion, AutoAddPackMulti, BarrelCam, ChatFlagDrops, ChatModuleToggles, ChatPlayerToggle, ChatProfanityFilter, CloudShadows,
        ControllerRawInput, DepthOfField, FullScreen, GameTips, GrassEnabled, JoystickAiming, JoystickTurning, MotionBlur, PrecAimAlwaysOn,
        PrecisionTurning, StickyThrottle, SunShafts, TargetElevationToggle, ThrottleZeroClamp, VSync;
    public float AimingDeadZone, CameraSmoothing, InGameUIScale, JoystickDeadZone, JoystickDeadZoneTurning, MasterVolume, MaxAimSensLite, MusicVolume,
        PrecAimSensJackal, PrecAimSensLite, PrecAimSensMammoth, PrecAimSensPhantom, ShotCounterResetTimer, WeatherVolume;
    public int ScreenWidth, ScreenHeight, TextureQuality, VolumetricQuality;
}
public enum KeybindingActions
{
    AimDown, AimLeft, AimRight, AimUp, ChatActivate, CloakToggle, DecoySmokeToggle, DroneCall, FireMain, FlagHolderToggle, Forward, KillThrottle,
    LancerToggle, MagnifierReset, MagnifierZoomIn, MagnifierZoomOut, MineDeact, MineDetno, MineImpulse, MineProx, MineSweeper, MissileBattery,
    MissileDeact, MissileFlash, MissileImpulse, MissilePhoenix, MissileScorpion, NightVision, PackMultiplierToggle, Precision, RadarAutoTarget,
    RadarBotTarget, RadarLarger, RadarSmaller, Recenter, Reverse, ShieldsEqualize, ShieldsForward, ShieldsRear, ShieldsToggle, SpotEnemy,
    SpotFriendly, StationCapture, StationGun, StatsBoard, StealthToggle, SwitchWeapon, TeamChatActivate, Thrusters, ThrustersBoost, Turbo,
    TurnLeft, TurnRight
}
public class ImpulseParams : MonoBehaviour
{
    public static ImpulseParams Singleton;
    public float airBoostPower, bounceVelocityScaler, dragFrac1, fallingDamageGlobalMod, fallingDamageImmunityTimer, fallingDamageImmunityTimerInit,
        fallingDamageImmunityTimerScorp, fallingDamagePlanarMod, fallingDamageVelocity, finalBounceScaler, fricFrac1,
        maxRampBounceVelocity, maxWallBounciness, minRampBounceVelocitySqr, minWallBounciness, missileContactPointsInc, missileDownMod,
        missileDownModMax, missilePower, missilePowerPhx, missilePowerScorpion, missileUpMod, missileUpModMax, modTimer, modTimerPhx,
        momentumFinalScaling, momentumSlopeFactor, rampBounceTimer, rampBounceTimerConsecutive, rampBounceTimerFromWall, rampTorqueDelayTime,
        rampTorqueScaling, scorpionAirShootBooster, ticksFactor1, ticksFactor2, torqueScaling, upsideDownPower, wallBounceScaler, weightModTimer;
    public int maxContactPointsInc;
    public uint maxDTicksForDirMod, throttleReactivationTicks, ticksCutOff1, ticksCutOff2;
}
public class ArenaDetails
{
    public enum Layers { Player, TankBaseArmored, TankBaseUnarmored, LandedMissileBaseArmored, MissileBaseDrones, MissileBaseEMP, MissileBaseRadar, MissileBaseUnarmored, TankMissileBaseGround, UI, AI, Platforms }
    public enum ArenaHierarchy { ReconStations, Bases, Units }
}
public enum WeaponId : ushort { APHeavyAugment, BatteryMissile, DeactMissile, FlashMissile, ImpulseCannon, ImpulseMissile, IonCannon, PhoenixMissile, PlasmaCannon }
