/// <summary>
/// One action per key binding; the names are the string fields of KeybindingActionsObject, in the
/// same order.
/// </summary>
public enum KeybindingActions
{
    // Free Look
    AimUp,
    AimDown,
    AimLeft,
    AimRight,
    Recenter,
    Precision,

    // Tank Control
    Forward,
    Reverse,
    TurnLeft,
    TurnRight,
    Thrusters,
    ThrustersBoost,
    Turbo,
    KillThrottle,
    FireMain,
    LancerToggle,
    PackMultiplierToggle,
    SwitchWeapon,

    // Weapons
    MissileBattery,
    MissileDeact,
    MissileFlash,
    MissileImpulse,
    MissilePhoenix,
    MissileScorpion,
    MineDeact,
    MineDetno,
    MineImpulse,
    MineProx,
    MineSweeper,

    // Turret control
    ShieldsForward,
    ShieldsRear,
    ShieldsEqualize,
    ShieldsToggle,

    // Communication
    ChatActivate,
    TeamChatActivate,
    StatsBoard,

    // Items
    CloakToggle,
    DecoySmokeToggle,
    DroneCall,
    FlagHolderToggle,
    MagnifierReset,
    MagnifierZoomIn,
    MagnifierZoomOut,
    NightVision,
    SpotEnemy,
    SpotFriendly,
    StationCapture,
    StationGun,
    StealthToggle,

    // Misc
    RadarSmaller,
    RadarLarger,
    RadarAutoTarget,
    RadarBotTarget
}
