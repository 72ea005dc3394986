/*
 * Turns the local player's mine keybindings into network requests. Update polls the keys in a
 * fixed priority order and gates each on _IsValidMiningMode and the tank's remaining stock. It
 * then either sends a two-bit mine drop request or builds a sweep request. Sweep requests scan the
 * client's mine pools around the tank, or around detnoLocation when detonating, and pack the found
 * mine ids into a bit stream. The public detno fields are read here but only ever reset, by
 * ResetDetno on disable, and Start must run before Update because _IsValidMiningMode reads the
 * cached playerController.
 */
using System.Collections.Generic;
using UnityEngine;

public class MinesController : MonoBehaviour {

    private static MinesController _singleton;

    #region Singleton
    public static MinesController Singleton {
        get => _singleton;
        // The first instance to Awake is kept; a later, different instance has its component (not
        // its GameObject) destroyed, so only one controller reacts to input.
        private set {
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value) {
                Debug.Log("MinesController instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }
    private void Awake() => Singleton = this;
    /// <summary>
    /// Disabling clears the detonator state so a re-enabled controller cannot trigger a stale detno
    /// location.
    /// </summary>
    private void OnDisable() => ResetDetno();
    #endregion // Singleton

    private Controller playerController;
    public MinePoolManager detnoMinePool;
    /// <summary>
    /// Time.time before which no mine action is accepted; DropRequest pushes it 0.5 s ahead, while
    /// sweeps leave it unchanged.
    /// </summary>
    private float m_dropRateTimeStamp;

    private void Start() {
        m_dropRateTimeStamp = 0f;
        playerController = NetworkManager.Singleton.playerController;
    }

    #region DetonatorControl
    [Header("Detno Info")]
    public bool detnoReady;
    public Vector3 detnoLocation;
    public int detnoId;

    public void ResetDetno() {
        detnoId = -1;
        detnoLocation = Vector3.zero;
        detnoReady = false;
    }
    #endregion // DetonatorControl

    private bool _IsValidMiningMode() {
        // The comparison is strict. With the stamp at 0 from Start, input is accepted once
        // Time.time passes 0, and after a drop at t=10 the next is allowed only after t=10.5.
        bool enoughTimeElapsed = Time.time > m_dropRateTimeStamp;
        bool notTypingInChat = !playerController.typingInChat;
        bool notInRecon = !NetworkManager.Singleton.playerController.inRecon;
        return enoughTimeElapsed && notTypingInChat && notInRecon;
    }

    private void Update() {
        // The detonator key is checked first. If a detno is armed it detonates instead of
        // dropping; if neither is possible, control falls through to the other keys in the same
        // frame.
        if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.MineDetno) && _IsValidMiningMode()) {
            if (detnoReady) {
                SweepRequest(true);
                return;
            } else if (NetworkManager.Singleton.playerController.tankModules.detnoMines > 0) {
                // Type 3 is the detno mine; the branches below use 0 for proximity, 1 for deact
                // and 2 for impulse.
                DropRequest(3);
                return;
            }
        }
        // Each branch returns, so at most one request is sent per frame and the earlier key wins
        // when several are pressed together.
        if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.MineProx) && NetworkManager.Singleton.playerController.tankModules.proxMines > 0 && _IsValidMiningMode()) {
            DropRequest(0);
            return;
        }
        if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.MineDeact) && NetworkManager.Singleton.playerController.tankModules.deactMines > 0 && _IsValidMiningMode()) {
            DropRequest(1);
            return;
        }
        if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.MineImpulse) && NetworkManager.Singleton.playerController.tankModules.impulseMines > 0 && _IsValidMiningMode()) {
            DropRequest(2);
            return;
        }
        if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.MineSweeper) && NetworkManager.Singleton.playerController.tankModules.mineSweepers > 0 && _IsValidMiningMode()) {
            SweepRequest();
            return;
        }
    }

    #region SpawnRequest
    private void DropRequest(ushort mineType) {
        // The cooldown is set before sending, so a repeated key press cannot issue a second drop
        // within half a second.
        m_dropRateTimeStamp = Time.time + 0.5f;

        Riptide.Message message = Riptide.Message.Create(Riptide.MessageSendMode.Unreliable, ClientToServerId.MinesSpawn);
        // Two bits cover types 0 to 3, which is exactly the set Update passes in.
        message.AddBits(mineType, 2);

        NetworkManager.Singleton.client.Send(message);
    }
    #endregion // SpawnRequest

    #region SweepRequest
    /// <summary>
    /// ServerTick of the last sent sweep, used by SweepRequest to throttle sweeps.
    /// </summary>
    [SerializeField] private uint lastSweepReqTick = 0;
    private List<ushort> _SweepForMineType(int mineType, bool canDetno, Vector3 sweeperPosition) {
        var minesSweeped = new List<ushort>();

        // Mines are children of the pool indexed by type, and inactive children are skipped.
        var minePool = MinePool.Singleton.minePoolManagers[mineType];

        int minesInPool = minePool.transform.childCount;

        float sweepRadiusSqr = canDetno ? GameParams.detnoMineRadiusSqr : GameParams.mineSweeperRadiusSqr;

        for (int i = 0; i < minesInPool; i++) {
            MineBehavior mine = minePool.transform.GetChild(i).GetComponent<MineBehavior>();
            if (!mine.gameObject.activeSelf)
                continue;

            // A detonation sweeps every active mine in range, including the local player's; an
            // ordinary sweep skips mines whose colorId matches the local player's.
            bool canSweep = canDetno;
            if (!canSweep)
                canSweep = mine.colorId != NetworkManager.Singleton.playerPool.localPlayerManager.color.colorId;

            if (canSweep) {
                if ((sweeperPosition - mine.transform.position).sqrMagnitude < sweepRadiusSqr) {
                    minesSweeped.Add(mine.mineId);
                    // Stops at 30 ids per type so the count fits the 5-bit field SweepRequest
                    // writes, which holds at most 31.
                    if (minesSweeped.Count == 30)
                        break;
                }
            }
        }

        return minesSweeped;
    }
    private void SweepRequest(bool isDetno = false) {
        // Throttle example: with a tick rate of 20 and the last sweep at tick 100, a request is
        // only sent from tick 121 on. Earlier calls send nothing.
        if (NetworkManager.Singleton.ServerTick - lastSweepReqTick > NetworkManager.Singleton.clientTickRate) {
            Vector3 sweeperPos = playerController.tankProps.rigidBody.position;
            if (isDetno) {
                Debug.LogFormat("Attempting to trigger detno");
                sweeperPos = new Vector3(detnoLocation.x, detnoLocation.y, detnoLocation.z);
            }

            // Fetch & compress the mines for deletion
            var proxMinesSweeped = _SweepForMineType(0, isDetno, sweeperPos);
            int proxMinesLength = proxMinesSweeped.Count;
            var deactMinesSweeped = _SweepForMineType(1, isDetno, sweeperPos);
            int deactMinesLength = deactMinesSweeped.Count;
            var impulseMinesSweeped = _SweepForMineType(2, isDetno, sweeperPos);
            int impulseMinesLength = impulseMinesSweeped.Count;

            bool hasMines = proxMinesLength + deactMinesLength + impulseMinesLength > 0;

            Riptide.Message message = Riptide.Message.Create(Riptide.MessageSendMode.Unreliable, ClientToServerId.MinesSweepRequest);
            message.AddBool(isDetno);
            message.AddBool(hasMines);
            // Each type is written as a 5-bit count followed by that many 11-bit ids, in the order
            // prox, deact, impulse, so ids must fit in 0 to 2047. With no mines found, only the
            // two flags are sent, so the server still receives a detno attempt.
            if (hasMines) {
                message.AddBits((ushort)proxMinesLength, 5);
                for (int i = 0; i < proxMinesLength; i++) {
                    message.AddBits( proxMinesSweeped[i], 11 );
                }
                message.AddBits((ushort)deactMinesLength, 5);
                for (int i = 0; i < deactMinesLength; i++) {
                    message.AddBits( deactMinesSweeped[i], 11 );
                }
                message.AddBits((ushort)impulseMinesLength, 5);
                for (int i = 0; i < impulseMinesLength; i++) {
                    message.AddBits( impulseMinesSweeped[i], 11 );
                }
            }

            NetworkManager.Singleton.client.Send(message);
            // Recorded after sending, so the throttle window counts from this sweep.
            lastSweepReqTick = NetworkManager.Singleton.ServerTick;
        }
    }
    #endregion // SweepRequest
}
