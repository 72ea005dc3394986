/*
 * Decides each frame whether the local player may call drones, and sends an unreliable drone-call
 * message to the server when the bound key is pressed while ready. Readiness combines the
 * controller's chat, recon and ground state with a 0.25-second cooldown and per-drone distances
 * from the Distances singleton. The isReady setter refreshes the consumables text only when
 * readiness changes.
 */
using Riptide;
using UnityEngine;

public class DronesController : MonoBehaviour
{
    [SerializeField] private bool _isReady;

    public bool isReady
    {
        get { return this._isReady; }
        set 
        {
            if (this._isReady != value)
            {
                this._isReady = value;
                if (InventoryUI.Singleton != null)
                {
                    InventoryUI.Singleton.UpdateConsumablesText();
                }
            }
        }
    }

    /// <summary>
    /// Time before which another call is refused; it is set 0.25 seconds ahead on each call.
    /// </summary>
    private float m_callTimeStamp;
    private Controller playerController;

    private void Start()
    {
        this.playerController = NetworkManager.Singleton.playerController;
    }

    private bool _IsReady()
    {
        bool trigger_isOff = Time.time > this.m_callTimeStamp;
        bool tank_isActive = this.playerController.typingInChat == false;
        bool tank_isInCombat = this.playerController.inRecon == false;
        bool tank_isGrounded = this.playerController.grounded;
        bool canCallDrones = trigger_isOff && tank_isActive && tank_isInCombat && tank_isGrounded;

        // Starts true. Any drone entry with a squared 2D distance under 1, for drone ids 1 through
        // 4, makes it false. The distances are read only when the other conditions already allow a
        // call.
        bool dronesAreDeployed = true;
        if (canCallDrones == true)
        {
            for (int droneId = 1; droneId < 5; droneId++)
            {
                Distances.dDistances[] m_drones = Distances.Singleton.drone[droneId];
                for (int i = 0; i < m_drones.Length; i++)
                {
                    if (m_drones[i].distanceSqr2dOther < 1f)
                    {
                        dronesAreDeployed = false;
                    }
                }
            }
        }

        return canCallDrones && dronesAreDeployed;
    }

    private void Update()
    {
        // NOTE: This isn't a ready status, for the player, because they might've fired this frame.
        if (this.playerController.tankModules.droneController == true)
        {
            // Readiness is recomputed every frame before the key check, so a call sent this frame
            // only affects the next frame's result.
            this.isReady = this._IsReady();

            if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.DroneCall) && isReady)
            {
                this.m_callTimeStamp = Time.time + 0.25f;
                // An unreliable message can be lost, and nothing here resends it.
                Riptide.Message message = Riptide.Message.Create(MessageSendMode.Unreliable, ClientToServerId.DroneCall);
                NetworkManager.Singleton.client.Send(message);
            }
        }
    }

}
