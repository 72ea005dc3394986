using UnityEngine;

/// <summary>
/// Recon screen (the loadout and module pages): child 0 is shown while the local tank is parked in
/// recon. Driven each frame by ArenaUI.
/// </summary>
public class ReconUI : MonoBehaviour
{
    private static ReconUI _singleton;
    public static ReconUI Singleton
    {
        get => _singleton;

        private set
        {
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"ReconUI instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    private void Awake() => Singleton = this;

    public void ManagedUpdate()
    {
        transform.GetChild(0).gameObject.SetActive(NetworkManager.Singleton.playerController.inRecon);
    }
}
