// Game-server stand-in: a player's inventory as SendClientUpdates._SendInventoryUpdate writes it (InventoryUpdate).
using Riptide;

public class Inventory
{
    // Counts are kept as sent: apRounds in threes, heatRounds in twelves, each clamped to its bit width.
    public bool cannon;
    public ushort apRounds;
    public ushort heatRounds;
    public ushort batteryPacks;
    public bool capacityDoubler, feedDoubler, feedSuppressor, autoRepair, cloak, shields, shieldsDoubler, stealth,
        ionCannon, lancer, lancerCell, packMultiplier, packILaser, packIILaser, packIVLaser;
    public ushort batteryMissiles, deactMissiles, flashMissiles, missileLaunchers, impulseMissiles, phoenixMissiles,
        detnoMines, proxMines, mineSweepers;
    public bool dampener, decoySmoke, dopplerRadar, dopplerReceiver, droneController, flagHolder, magnifier, nvEnhancer,
        stationCapture;
    public ushort stationGuns, thrustersPacks, turboBoosts;

    public static Inventory Read(Message message)
    {
        Inventory inventory = new Inventory();
        inventory.cannon = message.GetBool();
        message.GetBits(4, out inventory.apRounds);
        message.GetBits(6, out inventory.heatRounds);
        message.GetBits(4, out inventory.batteryPacks);
        inventory.capacityDoubler = message.GetBool();
        inventory.feedDoubler = message.GetBool();
        inventory.feedSuppressor = message.GetBool();
        inventory.autoRepair = message.GetBool();
        inventory.cloak = message.GetBool();
        inventory.shields = message.GetBool();
        inventory.shieldsDoubler = message.GetBool();
        inventory.stealth = message.GetBool();
        inventory.ionCannon = message.GetBool();
        inventory.lancer = message.GetBool();
        inventory.lancerCell = message.GetBool();
        inventory.packMultiplier = message.GetBool();
        inventory.packILaser = message.GetBool();
        inventory.packIILaser = message.GetBool();
        inventory.packIVLaser = message.GetBool();
        message.GetBits(2, out inventory.batteryMissiles);
        message.GetBits(2, out inventory.deactMissiles);
        message.GetBits(3, out inventory.flashMissiles);
        message.GetBits(3, out inventory.missileLaunchers);
        message.GetBits(3, out inventory.impulseMissiles);
        message.GetBits(3, out inventory.phoenixMissiles);
        message.GetBits(4, out inventory.detnoMines);
        message.GetBits(4, out inventory.proxMines);
        message.GetBits(4, out inventory.mineSweepers);
        inventory.dampener = message.GetBool();
        inventory.decoySmoke = message.GetBool();
        inventory.dopplerRadar = message.GetBool();
        inventory.dopplerReceiver = message.GetBool();
        inventory.droneController = message.GetBool();
        inventory.flagHolder = message.GetBool();
        inventory.magnifier = message.GetBool();
        inventory.nvEnhancer = message.GetBool();
        inventory.stationCapture = message.GetBool();
        message.GetBits(2, out inventory.stationGuns);
        message.GetBits(4, out inventory.thrustersPacks);
        message.GetBits(4, out inventory.turboBoosts);
        return inventory;
    }
}
