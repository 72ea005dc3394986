#pragma warning disable
using System.Collections.Generic;
using UnityEngine;
public class PlayerManager : MonoBehaviour
{
    public class PlayerModules
    {
        public PlayerModules(bool[] inventory) { }
        public bool cloak, cloakDisabled, decoySmoke, dopplerRadar, flagHolder, grounded, shieldsDoubler, stealth, usingAirBoost, usingThrusters;
        public ushort magnified;
        public byte usingAirBoostDir; // filled by GetBits(3, out ...): byte/ushort/uint/ulong all fit
    }
    public class Info_
    {
        public bool afk, airShotCapable, inRecon, isInGame, isRespawning, onReconBase, subbed;
        public ushort clientId, location, pingMs;
        public string displayName, name;
        public uint serverPId;
    }
    public class Cache_ { public Quaternion aimingVector, rotation; public Vector3 position; public bool changedAimingVector, changedPosition, changedRotation, paused; public uint packetId, tick; }
    public class Color_ { public int arenaColorPlayerId; public ushort arenaPlayerId, colorId, tankId; public Color color; }
    public class Events_ { public uint batteryMissileHitTick, deactMissileHitTick, flashMissileHitTick; }
    public class Health_ { public bool above50hp, dopplerDetectable, isAlive, isOnFire, isSmoking; public byte shieldsFront, shieldsRear; }
    public class PacketInfo_ { public uint arenasChatBox, chatbox, exploded, flagPickUpRequest, leaveArena, lobbyChatbox, locationChange, logout, privateMessage, reconCaptureRequest, reconGunSpawn; }
    public class Rankings_ { public byte emblemId_force, emblemId_lobby, emblemId_phoenix, emblemId_regular, idForce, idPhoenix, idRegular; public short idLobby; }
    public class Stats_ { public int botKills, impulseAirShots, kills, phxKillAssists; public uint bounty, score; public ushort deaths; public bool updated; }
    public class Teams_ { public ushort inviteId, ranking, teamId; public string name, tag; public bool tagMandatory, tagOn, tagPresent; }
    public Info_ info; public Cache_ cache; public Color_ color; public Events_ events; public Health_ health;
    public PlayerModules modules; public PacketInfo_ packetInfo; public Rankings_ rankings; public Stats_ stats; public Teams_ teams;
    public bool isLocal;
    public GameObject tankObject;
    public Transform tankTurretObject;
    public List<TransformUpdate> targetsList;
    public Queue<TransformUpdate> targetsQueue;
    public uint[] uIntDataBuffer;
    public uint[] uIntDataBufferWeapon;
    public void ChangeTankObject() { }
    public void DisableCloak(float seconds) { }
    public void EnterArena(ushort arenaId, ushort colorId, ushort arenaColorPlayerId, ushort arenaPlayerId, bool playing) { }
    public void ExplodeTank() { }
    public void InitNewPlayer(string name, ushort clientId, ushort serverPId, ushort location, bool isInGame, bool isAFK, ushort colorId, ushort tankId, bool arg9, ushort arenaPlayerId = 0) { }
    public void LeaveArena() { }
    public void Reset() { }
    public void ResetBounty() { }
    public void SetDisplayName() { }
    public void SetInRecon() { }
    public void SetNewTeam(ushort clanId, string clanName, ushort clanHighestRank, bool isAllied, string allyTag, bool isAllyOwner, bool isAllyApplicant) { }
    public void ToggleTankObject(bool on) { }
    public void UpdateLocation(ushort location) { }
    public void UpdateTank(ushort tankId) { }
    public void UpdateTargets(Vector3 position, Quaternion rotation, Quaternion turretRotation, uint tick, uint packetId) { }
}
