/// <summary>
/// Fixed numbers of the arena scenes: Unity layer numbers and the child order of an arena root.
/// </summary>
public class ArenaDetails
{
    // Unity layer numbers, also indices into a camera's 32 layer cull distances.
    public enum Layers
    {
        UI = 5,
        Player = 8,
        TankBaseArmored = 11,
        TankBaseUnarmored = 12,
        MissileBaseDrones = 15,
        MissileBaseEMP = 16,
        MissileBaseRadar = 18,
        MissileBaseUnarmored = 19,
        AI = 23,
        Platforms = 25,
        TankMissileBaseGround = 28,
        LandedMissileBaseArmored = 29
    }

    // Child indices under an arena root (see Distances.SetGameObjectsReferences).
    public enum ArenaHierarchy
    {
        Bases = 3,
        ReconStations = 4,
        Units = 6
    }
}
