/*
 * Shows packet loss and smoothed round-trip time in one label. SetPacketLoss formats the loss to
 * one decimal place and appends the connection's SmoothRTT as read at call time. For example, 2.37
 * with an RTT of 40 reads 2.4%, then a line break, then 40ms.
 */
using UnityEngine;
using TMPro;

public class PingDisplay : MonoBehaviour
{
    private static PingDisplay _singleton;
    public static PingDisplay Singleton
    {
        get => _singleton;

        private set
        {
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"PingDisplay instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    private void Awake() => Singleton = this;

    public TextMeshProUGUI pingText;

    public void SetPacketLoss(float packetLoss)
    {
        pingText.text = packetLoss.ToString("n1") + "%\n" + NetworkManager.Singleton.client.Connection.SmoothRTT.ToString() + "ms";
    }
}
