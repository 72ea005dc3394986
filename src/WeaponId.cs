/// <summary>
/// Weapon ids are weapon pool child indices (see WeaponsController). Ids below IonCannon are the
/// flat-damage guns: 0 drone gun, 1 station gun, 2 to 7 the pack lasers, 8 the lancer.
/// </summary>
public enum WeaponId : ushort
{
    IonCannon = 9,
    ImpulseMissile = 10, // the force missile
    PhoenixMissile = 11,
    DeactMissile = 12,
    FlashMissile = 13,
    BatteryMissile = 14,
    ImpulseCannon = 15, // the scorpion missile
    APHeavyAugment = 16, // AP round
    PlasmaCannon = 17 // HEAT round
}
