/*
 * Keeps one pool manager per mine type under this object and turns server messages into spawning,
 * sweeping, triggering and despawning mines on this client. Static Riptide handlers decode
 * bit-packed messages and call into the singleton. The singleton takes a pooled object, places it,
 * and records a mapping from an id to its child index in the matching manager. Types 0 to 2 are
 * keyed by a per-color global mine id, and type 3 (detno) is keyed by the owner's client id.
 * Inside the spawn and sweep methods a client id of 0 stands for the local player, whose drops
 * spend inventory and play the drop sound. SendTriggerRequest builds the one outgoing request.
 */
using Riptide;
using System.Collections.Generic;
using UnityEngine;

public class MinePool : MonoBehaviour
{
    private static MinePool _singleton;
    /// <summary>
    /// The first instance to assign itself is kept. A later, different instance has its MinePool
    /// component destroyed.
    /// </summary>
    public static MinePool Singleton
    {
        get => _singleton;
        private set
        {
            if (_singleton == null)
            {
                _singleton = value;
            }
            else if (_singleton != value)
            {
                Debug.Log($"MinePool instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    public AudioSource mineDropAudio;
    public MinePoolManager_v2[] minePoolManagers;

    private void Awake()
    {
        Singleton = this;
    }

    private void OnEnable()
    {
        // The managers are collected on enable, so their order follows child order in the
        // hierarchy, and every mineType index into this array relies on that order.
        minePoolManagers = transform.GetComponentsInChildren<MinePoolManager_v2>();
    }

    public void ReturnAllToPools()
    {
        foreach (MinePoolManager_v2 _mgr in minePoolManagers)
        {
            _mgr.ReturnAll();
        }
    }

    public void SendTriggerRequest(ushort mineType, List<ushort> triggerList)
    {
        // The request is packed as a 2-bit mine type, a 3-bit count and one 11-bit id per entry.
        // The count is capped at GameParams.mineTriggerListCapacity, and list entries past the cap
        // are not sent.
        Riptide.Message message = Riptide.Message.Create(MessageSendMode.Reliable, ClientToServerId.MinesTriggerRequest);
        message.AddBits(mineType, 2);
        ushort numTrig = (ushort)Mathf.Min(triggerList.Count, GameParams.mineTriggerListCapacity);
        message.AddBits(numTrig, 3);
        for (int i = 0; i < numTrig; i++)
        {
            message.AddBits(triggerList[i], 11);
        }
        NetworkManager.Singleton.client.Send(message, true);
    }

    public void DeSpawnMinesFromClientId(ushort fromClientId)
    {
        foreach (MinePoolManager_v2 _minePoolM in minePoolManagers)
        {
            _minePoolM.ReturnFromClientId(fromClientId);
        }
    }

    public void SpawnMine(ushort mineType, ushort localMineId, Vector3 spawnPosition, Vector3 spawnNormal, ushort fromClientId = 0, bool init = false)
    {
        // An id of 0 means the local player, so the color comes from the local player manager; any
        // other id is looked up in the player table. The color is used only in the log lines.
        int _colorId = fromClientId > 0 ? NetworkManager.Singleton.playerPool.players[fromClientId].color.colorId : NetworkManager.Singleton.playerPool.localPlayerManager.color.colorId;
        // Initial-sync calls for id 0 log an error and return before any pooled object is taken.
        if (fromClientId == 0 && init)
        {
            Debug.LogFormat($"ERROR init spawn mine >> mineType:{mineType}, localMineId:{localMineId}, fromClientId:{fromClientId}, colorId:{_colorId}");
            return;
        }

        Debug.LogFormat($"Spawning mine >> mineType:{mineType}, localMineId:{localMineId}, fromClientId:{fromClientId}, colorId:{_colorId}, pos:{spawnPosition}");
        GameObject _mine = minePoolManagers[mineType].pool.Get();
        _mine.transform.position = spawnPosition;
        // Rotates the mine so that its up axis matches the surface normal.
        _mine.transform.rotation = Quaternion.FromToRotation(Vector3.up, spawnNormal);
        MineBehavior _mineBehavior = _mine.transform.GetComponent<MineBehavior>();
        _mineBehavior.SetProps(fromClientId, mineType, localMineId);
        // The global id offsets the local id by color block, using the colorId the behaviour holds
        // after SetProps, with colors counted from 1. For example, with 400 slots per color,
        // colorId 2 and local id 5 give 400 + 5 = 405.
        ushort _colorBondary = (ushort)(GameParams.maxMineTypePerColor * (_mineBehavior.colorId - 1));
        ushort _globalMineId = (ushort)(localMineId + _colorBondary);
        // Sweep and trigger messages carry only this global id, so the mapping is how they find
        // this child by its sibling index.
        minePoolManagers[mineType].AssignMapping(_globalMineId, _mine.transform.GetSiblingIndex());
        // Only the local player's own drops spend a mine of that type, refresh the consumables
        // text and play the drop sound.
        if (fromClientId == 0)
        {
            switch (mineType)
            {
                case 0:
                    NetworkManager.Singleton.playerController.tankModules.proxMines -= 1;
                    break;
                case 1:
                    NetworkManager.Singleton.playerController.tankModules.deactMines -= 1;
                    break;
                case 2:
                    NetworkManager.Singleton.playerController.tankModules.impulseMines -= 1;
                    break;
                default:
                    break;
            }

            InventoryUI.Singleton.UpdateConsumablesText();
            mineDropAudio.Play();
        }

        // Only live drops, not initial-sync spawns, switch the rigidbody out of kinematic mode.
        if (!init)
        {
            _mineBehavior.rb.isKinematic = false;
        }
    }

    public void SpawnDetno(Vector3 spawnPosition, Vector3 spawnNormal, ushort fromClientId = 0, bool init = false)
    {
        int _colorId = fromClientId > 0 ? NetworkManager.Singleton.playerPool.players[fromClientId].color.colorId : NetworkManager.Singleton.playerPool.localPlayerManager.color.colorId;
        if (fromClientId == 0 && init)
        {
            Debug.LogFormat($"ERROR init detno >> fromClientId:{fromClientId}, colorId:{_colorId}");
            return;
        }

        Debug.LogFormat($"Spawning detno >> fromClientId:{fromClientId}, colorId:{_colorId}, pos:{spawnPosition}");
        // Detnos always use manager 3 with mine id 0, and their mapping is keyed by the owner's
        // client id instead of a mine id.
        GameObject _detno = minePoolManagers[3].pool.Get();
        _detno.transform.position = spawnPosition;
        _detno.transform.rotation = Quaternion.FromToRotation(Vector3.up, spawnNormal);
        MineBehavior _detnoBehavior = _detno.transform.GetComponent<MineBehavior>();
        _detnoBehavior.SetProps(fromClientId, 3, 0);
        minePoolManagers[3].AssignMapping(fromClientId, _detno.transform.GetSiblingIndex());
        if (fromClientId == 0)
        {
            NetworkManager.Singleton.playerController.tankModules.detnoMines -= 1;
            // For the local player, the detno's position and child index are stored on
            // MinesController, and its ready flag is set.
            MinesController.Singleton.detnoReady = true;
            MinesController.Singleton.detnoLocation = spawnPosition;
            MinesController.Singleton.detnoId = _detno.transform.GetSiblingIndex();
            mineDropAudio.Play();
            InventoryUI.Singleton.UpdateConsumablesText();
        }

        if (!init)
        {
            _detnoBehavior.rb.isKinematic = false;
        }
    }

    public void SweepDetno(ushort fromClientId)
    {
        // A detno is swept by triggering its owner's entry in manager 3, because that is how
        // SpawnDetno mapped it.
        minePoolManagers[3].Trigger(fromClientId);
    }

    public void SweepMine(ushort mineType, ushort globalMineId, ushort fromClientId)
    {
        Debug.LogFormat($">> Sweeping mineType:{mineType}, globalMineId:{globalMineId}, fromClientId:{fromClientId}");
        minePoolManagers[mineType].Sweep(globalMineId, fromClientId);
    }

    [MessageHandler((ushort)ServerToClientId.minesSweepRequest)]
    static void MinesSweepRequest(Riptide.Message message)
    {
        // Layout: a 12-bit sender id and two flags. When the mines flag is set, three blocks
        // follow, each a 5-bit count and then that many 11-bit global ids, in the order prox,
        // deact, impulse, which matches mine types 0, 1 and 2.
        message.GetBits(12, out ushort fromClientId);
        bool _hasDetno = message.GetBool();
        bool _hasMines = message.GetBool();
        bool isMyMineSweepRequest = fromClientId == NetworkManager.Singleton.client.Id;
        // The local sender is mapped to 0, the id that the sweep and spawn methods use for the
        // local player.
        ushort localClientId = isMyMineSweepRequest ? (ushort)0 : fromClientId;
        if (_hasDetno)
        {
            Singleton.SweepDetno(localClientId);
        }

        if (_hasMines)
        {
            message.GetBits(5, out ushort numProxMines);
            for (int p = 0; p < numProxMines; p++)
            {
                message.GetBits(11, out ushort globalMineId);
                Singleton.SweepMine(0, globalMineId, localClientId);
            }

            message.GetBits(5, out ushort numDeactMines);
            for (int d = 0; d < numDeactMines; d++)
            {
                message.GetBits(11, out ushort globalMineId);
                Singleton.SweepMine(1, globalMineId, localClientId);
            }

            message.GetBits(5, out ushort numImpulseMines);
            for (int i = 0; i < numImpulseMines; i++)
            {
                message.GetBits(11, out ushort globalMineId);
                Singleton.SweepMine(2, globalMineId, localClientId);
            }
        }

        // Only the requesting client updates its inventory. A sweep that includes a detno resets
        // the local detno state; otherwise one mine sweeper is used up.
        if (isMyMineSweepRequest)
        {
            if (_hasDetno)
            {
                NetworkManager.Singleton.playerController.playerMines.ResetDetno();
            }
            else
            {
                NetworkManager.Singleton.playerController.tankModules.mineSweepers -= 1;
                InventoryUI.Singleton.UpdateConsumablesText();
            }
        }
    }

    [MessageHandler((ushort)ServerToClientId.minesSpawn)]
    static void MinesSpawn(Riptide.Message message)
    {
        // Only types 0 to 2 carry an 11-bit local id. For type 3 the id stays 0 and the next field
        // is read at once.
        message.GetBits(2, out ushort mineType);
        ushort localMineId = 0;
        if (mineType < 3)
        {
            message.GetBits(11, out localMineId);
        }

        message.GetBits(12, out ushort fromClientId);

        short spawnPositionX = message.GetShort();
        short spawnPositionY = message.GetShort();
        short spawnPositionZ = message.GetShort();

        // The local sender becomes 0 so that SpawnMine and SpawnDetno take the local inventory
        // path.
        ushort localClient = fromClientId == NetworkManager.Singleton.client.Id ? (ushort)0 : fromClientId;
        // Hundredths become units and y is raised by 0.25, so a short y of 150 gives 1.75.
        Vector3 _spawnPosition = new Vector3((float)spawnPositionX / 100, (float)spawnPositionY / 100 + 0.25f, (float)spawnPositionZ / 100);
        if (mineType < 3)
        {
            Singleton.SpawnMine(mineType, localMineId, _spawnPosition, Vector3.up, localClient);
        }

        if (mineType == 3)
        {
            Singleton.SpawnDetno(_spawnPosition, Vector3.up, localClient);
        }
    }

    [MessageHandler((ushort)ServerToClientId.minesInitialize)]
    static void MinesInitialize(Riptide.Message message)
    {
        ushort myLocation = NetworkManager.Singleton.playerPool.localPlayerManager.info.location;
        int maxPlayersPerColor = ArenaPool.Singleton.arenaData[myLocation].maxPlayersPerColor;

        // Color has only 2 bits here, so values 0 to 3 are possible.
        message.GetBits(2, out ushort mineType);
        message.GetBits(2, out ushort colorId);

        if (mineType < 3)
        {
            // The payload holds one presence bit for every local id up to maxMineTypePerColor, and
            // each set bit is followed by coordinates. The reads must therefore stay in exactly
            // this order.
            for (int localMineId = 0; localMineId < GameParams.maxMineTypePerColor; localMineId++)
            {
                bool boolSpawn = message.GetBool();
                if (boolSpawn)
                {
                    // Slots are grouped by owner, maxMineTypePerClient at a time, in color blocks
                    // of maxPlayersPerColor. For example, with 10 per client and 20 players per
                    // color, local id 25 of color 1 gives 25 / 10 + 1 × 20 = 22.
                    int arenaPlayerId = (localMineId / GameParams.maxMineTypePerClient) + (colorId * maxPlayersPerColor);
                    // An arena player id of 80 or more ends the whole handler, and any later slots
                    // are left unread.
                    if (arenaPlayerId >= 80)
                    {
                        Debug.LogFormat($"ERROR:[MinePool:MinesInitialize] arenaPlayerId:{arenaPlayerId} exceeds allowed bounds, tried spawning localMineId:{localMineId}");
                        return;
                    }

                    ushort fromClientId = PlayerPool.Singleton.GetClientIdFromArenaPlayerId(myLocation, (ushort)arenaPlayerId);

                    // The coordinates here are 13, 12 and 13 bits wide, not the full shorts used
                    // by live spawns.
                    message.GetBits(13, out ushort spawnPositionX);
                    message.GetBits(12, out ushort spawnPositionY);
                    message.GetBits(13, out ushort spawnPositionZ);

                    // Tenths of a unit after ×10 and ÷100, x and z signed; e.g. 7958 gives -23.4.
                    int _sPX = (spawnPositionX << 19 >> 19) * 10;
                    // Y is unsigned, so its 0 to 4095 range maps to 0 to 409.5 units.
                    int _sPY = spawnPositionY * 10;
                    int _sPZ = (spawnPositionZ << 19 >> 19) * 10;

                    Vector3 _spawnPosition = new Vector3((float)_sPX / 100, (float)_sPY / 100 + 0.2f, (float)_sPZ / 100);
                    // A ray cast straight down from 0.2 above the decoded point, against the
                    // Default layer, moves the mine to 0.2 above the ground it hits and supplies
                    // the surface normal.
                    Physics.Raycast(_spawnPosition, Vector3.down, out RaycastHit hit, 100f, LayerMask.GetMask("Default"));
                    _spawnPosition = new Vector3(_spawnPosition.x, hit.point.y + 0.2f, _spawnPosition.z);
                    // Passes init as true, so the rigidbody is left as it is and the local
                    // inventory is not charged.
                    Singleton.SpawnMine(mineType, (ushort)localMineId, _spawnPosition, hit.normal, fromClientId, true);
                }
            }
        }
    }

    [MessageHandler((ushort)ServerToClientId.detnoHolder)]
    static void DetnosInitialize(Riptide.Message message)
    {
        ushort myLocation = NetworkManager.Singleton.playerPool.localPlayerManager.info.location;

        // There is one presence bit for each of 80 slots, and each set bit is followed by three
        // shorts. The slot number serves as the arena player id.
        for (int j = 0; j < 80; j++)
        {
            bool boolSpawn = message.GetBool();
            if (boolSpawn)
            {
                ushort fromClientId = PlayerPool.Singleton.GetClientIdFromArenaPlayerId(myLocation, (ushort)j);

                short spawnPositionX = message.GetShort();
                short spawnPositionY = message.GetShort();
                short spawnPositionZ = message.GetShort();

                // Same decoding as live spawns: hundredths plus 0.25 on y, before the ground
                // raycast replaces y.
                Vector3 _spawnPosition = new Vector3((float)spawnPositionX / 100, (float)spawnPositionY / 100 + 0.25f, (float)spawnPositionZ / 100);
                Physics.Raycast(_spawnPosition, Vector3.down, out RaycastHit hit, 100f, LayerMask.GetMask("Default"));
                _spawnPosition = new Vector3(_spawnPosition.x, hit.point.y + 0.2f, _spawnPosition.z);
                Singleton.SpawnDetno(_spawnPosition, hit.normal, fromClientId, true);
            }
        }
    }

    [MessageHandler((ushort)ServerToClientId.minesDeSpawn)]
    static void MinesDeSpawn(Riptide.Message message)
    {
        message.GetBits(12, out ushort fromClientId);
        // Every manager returns the objects belonging to this client.
        Singleton.DeSpawnMinesFromClientId(fromClientId);
    }

    [MessageHandler((ushort)ServerToClientId.minesSpawnError)]
    static void MineSpawnError(Riptide.Message message)
    {
        // Only codes 1 and 3 post a chat error, and any other code is ignored.
        message.GetBits(2, out ushort errorType);
        if (errorType == 1) // mine buffer full
        {
            ChatManager.Singleton.SendMessageToChat("Mine limit reached for this mine type", Message.MessageType.error);
        }

        if (errorType == 3) // unknown or pre-init error
        {
            ChatManager.Singleton.SendMessageToChat("Unknown mine error, please contact dev", Message.MessageType.error);
        }
    }

    [MessageHandler((ushort)ServerToClientId.minesTrigger)]
    static void MinesTriggerRequest(Riptide.Message message)
    {
        message.GetBits(12, out ushort fromClientId);
        message.GetBits(2, out ushort mineType);
        // The count is 3 bits wide, so at most 7 global ids follow, matching the width
        // SendTriggerRequest writes.
        message.GetBits(3, out ushort numTrig);
        MinePoolManager_v2 _minePoolM = Singleton.minePoolManagers[mineType];
        if (numTrig > 0)
        {
            for (int i = 0; i < numTrig; i++)
            {
                message.GetBits(11, out ushort globalMineId);
                _minePoolM.Trigger(globalMineId);
            }
        }

        // When the trigger answers this client's own request, that manager's lastTriggerTick is
        // set back to 0.
        if (fromClientId == NetworkManager.Singleton.client.Id)
        {
            _minePoolM.lastTriggerTick = 0;
        }
    }
}
