/*
 * Shows or hides two recon notice panels, a capture panel and a gun panel, based on the local
 * player controller's state.
 */
using UnityEngine;

public class CaptureNotice : MonoBehaviour
{
    // make singleton
    static CaptureNotice _singleton;
    public static CaptureNotice Singleton
    {
        get => _singleton;
        private set
        {
            if (_singleton == null)
            {
                _singleton = value;
            }
            else  if (_singleton != value)
            {
                Debug.Log($"{nameof(CaptureNotice)} instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }
    
    
    public GameObject capturePanel;
    public GameObject gunPanel;

    void Awake()
    {
        Singleton = this;
    }

    public void SetCaptureNotice()
    {
        // An onReconCapturable of -1 leaves the capture panel as it was. Any other value shows the
        // panel only when the station capture module is present.
        if (NetworkManager.Singleton.playerController.onReconCapturable > -1)
        {
            capturePanel.SetActive(NetworkManager.Singleton.playerController.tankModules.stationCapture);
        }
    }

    public void SetGunNotice()
    {
        // The gun panel shows only on a recon of the local player's own color, and only with at
        // least one station gun module.
        bool isOnOwnBase = NetworkManager.Singleton.playerController.onReconColorId == PlayerPool.Singleton.localPlayerManager.color.colorId;
        gunPanel.SetActive(isOnOwnBase && NetworkManager.Singleton.playerController.tankModules.stationGuns > 0);
    }    
}
