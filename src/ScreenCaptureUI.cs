using UnityEngine;

/// <summary>
/// Holds the build the intro screen shows as "Build N".
/// </summary>
public class ScreenCaptureUI : MonoBehaviour
{
    private static ScreenCaptureUI _singleton;
    public static ScreenCaptureUI Singleton
    {
        get => _singleton;

        private set
        {
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"ScreenCaptureUI instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    private void Awake() => Singleton = this;

    /// <summary>
    /// The version the client sends at login, so the label names the build the server checks.
    /// </summary>
    public string currentBuild => NetworkManager.Singleton.currentVersion.ToString();
}
