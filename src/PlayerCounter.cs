/*
 * Shows whether the client is connected and how many players are online. Each LateUpdate compares
 * both values with cached copies and rebuilds the text only when either differs.
 */
using TMPro;
using UnityEngine;

public class PlayerCounter : MonoBehaviour
{
    public TMP_Text status;
    public int cachedCount;
    public bool cachedStatus;

    private void OnEnable()
    {
        // Resetting the cache forces a refresh unless the live values are already 0 and
        // disconnected.
        cachedCount = 0;
        cachedStatus = false;
    }

    private void UpdateString()
    {
        string str = NetworkManager.Singleton.client.IsConnected ? "<color=green>Yes</color>\n" : "<color=red>No</color>\n";
        status.text = str + NetworkManager.Singleton.playersOnline;
    }
    
    private void LateUpdate()
    {
        if (cachedCount != NetworkManager.Singleton.playersOnline || cachedStatus != NetworkManager.Singleton.client.IsConnected)
        {
            UpdateString();
            
            cachedCount = NetworkManager.Singleton.playersOnline;
            cachedStatus = NetworkManager.Singleton.client.IsConnected;
        }
    }
}
