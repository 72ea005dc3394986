/*
 * Holds one received transform sample: packet id, tick, a teleport flag, tank position and
 * rotation, and turret rotation. Every setter is private, so after construction only Set can
 * change a sample. Set overwrites all six values at once, which lets one instance be reused for a
 * new sample.
 */
using UnityEngine;

// Caches updates for remote and local players
public class TransformUpdate
{
    public uint PacketId {get; private set;}
    public uint Tick {get ; private set;}

    public bool IsTeleport {get; private set;}

    public Vector3 Position {get; private set;}
    public Quaternion Rotation {get; private set;}
    public Quaternion TurretRotation {get; private set;}

    public TransformUpdate(uint packetId, uint tick, bool isTeleport, Vector3 position, Quaternion rotation, Quaternion turretRotation)
    {
        this.PacketId = packetId;
        this.Tick = tick;
        this.IsTeleport = isTeleport;
        this.Position = position;
        this.Rotation = rotation;
        this.TurretRotation = turretRotation;
    }

    public void Set(uint packetId, uint tick, bool isTeleport, Vector3 position, Quaternion rotation, Quaternion turretRotation)
    {
        this.PacketId = packetId;
        this.Tick = tick;
        this.IsTeleport = isTeleport;
        this.Position = position;
        this.Rotation = rotation;
        this.TurretRotation = turretRotation;
    }
}
