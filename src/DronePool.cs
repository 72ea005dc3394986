/*
 * Passes drone commands to the DroneGun component found under the arena's drone object for a given
 * color and drone id. It also turns two server messages, drone location and drone spawn, into
 * those commands. Both static handlers reach the live instance through
 * NetworkManager.Singleton.dronePool, so that field must be set before such messages arrive.
 */
using UnityEngine;
using Riptide;
public class DronePool : MonoBehaviour
{
    GameObject _GetDroneObject(int colorId, int droneId)
    {
        // The drone is looked up again through ArenaPool on every call and nothing is cached here,
        // so the color and id pair must name a drone the arena holds.
        return ArenaPool.Singleton.ArenaDrone(colorId, droneId).gameObject;
    }

    public void Capture(int colorId, int droneId, int reconIndex, bool skipToCapture = false)
    {
        DroneGun _gun = _GetDroneObject(colorId, droneId).GetComponentInChildren<DroneGun>();
        _gun.Capture(reconIndex, skipToCapture);
    }

    public void FinishCapture(int colorId, int droneId)
    {
        DroneGun _gun = _GetDroneObject(colorId, droneId).GetComponentInChildren<DroneGun>();
        _gun.finishedCapturing = true;
    }

    public void MoveTo(int colorId, int droneId, Vector2 newPosition)
    {
        DroneGun _gun = _GetDroneObject(colorId, droneId).GetComponentInChildren<DroneGun>();
        // MoveTo and SetLocation make the same DroneGun call and differ only in this flag, false
        // here and true there.
        _gun.MoveTo(newPosition, false);
    }

    public void Respawn(int colorId, int droneId)
    {
        DroneGun _gun = _GetDroneObject(colorId, droneId).GetComponentInChildren<DroneGun>();
        _gun.Respawn();
    }

    public void SetLocation(int colorId, int droneId, Vector2 newPosition)
    {
        DroneGun _gun = _GetDroneObject(colorId, droneId).GetComponentInChildren<DroneGun>();
        _gun.MoveTo(newPosition, true);
    }

    public void Spawn(int colorId, int droneId)
    {
        DroneGun _gun = _GetDroneObject(colorId, droneId).GetComponentInChildren<DroneGun>();
        _gun.Spawn();
    }

    [MessageHandler((ushort)ServerToClientId.droneLocation)]
    static void DroneMove(Riptide.Message message)
    {
        // Fields are read in the order they are packed: a 12-bit match id, which is read only to
        // move past it, then a 3-bit color, a 4-bit drone index and two shorts.
        message.GetBits(12, out ushort matchId);
        message.GetBits(3, out ushort colorId);
        message.GetBits(4, out ushort droneIndex);
        // Coordinates arrive as hundredths of a unit, so a short of -1250 becomes -12.5.
        float movementX = (float)message.GetShort() / 100f;
        float movementY = (float)message.GetShort() / 100f;
        Vector2 newPosition = new Vector2(movementX, movementY);
        NetworkManager.Singleton.dronePool.MoveTo(colorId, droneIndex, newPosition);
    }

    [MessageHandler((ushort)ServerToClientId.spawnDrone)]
    static void DroneSpawn(Riptide.Message message)
    {
        message.GetBits(3, out ushort colorId);
        message.GetBits(6, out ushort reconIndex);
        int _myLocation = NetworkManager.Singleton.playerController.config.info.location;
        int _numDrones = ArenaPool.Singleton.arenaData[_myLocation].numDronesPerBase;
        // The server sends a recon index, and taking it modulo the per-base drone count of the
        // local player's arena gives the drone slot. For example, index 13 with 5 drones per base
        // gives slot 3.
        ushort droneIndex = (ushort)(reconIndex % _numDrones);
        NetworkManager.Singleton.dronePool.Spawn(colorId, droneIndex);
    }
}
