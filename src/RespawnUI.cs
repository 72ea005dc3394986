using UnityEngine;

/// <summary>
/// Respawn notice: child 0 is shown while the local tank is destroyed and waiting to respawn.
/// Driven each frame by ArenaUI.
/// </summary>
public class RespawnUI : MonoBehaviour
{
    private static RespawnUI _singleton;
    public static RespawnUI Singleton
    {
        get => _singleton;

        private set
        {
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"RespawnUI instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    private void Awake() => Singleton = this;

    public void ManagedUpdate()
    {
        transform.GetChild(0).gameObject.SetActive(!NetworkManager.Singleton.playerController.playerHealth.isAlive);
    }
}
