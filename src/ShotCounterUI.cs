using UnityEngine;
using TMPro;

/// <summary>
/// Shot counter on the arena HUD, switched with the "#counter" chat command.
/// </summary>
public class ShotCounterUI : MonoBehaviour
{
    private static ShotCounterUI _singleton;
    public static ShotCounterUI Singleton
    {
        get => _singleton;

        private set
        {
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"ShotCounterUI instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    private void Awake() => Singleton = this;

    public TMP_Text counterText;

    /// <summary>
    /// Shows or hides every child. The counter keeps counting while hidden, so it shows its
    /// current value when turned on.
    /// </summary>
    public void ToggleGameObjects(bool toggle)
    {
        for (int i = 0; i < transform.childCount; i++)
            transform.GetChild(i).gameObject.SetActive(toggle);

        if (toggle)
            UpdateCounterText(NetworkManager.Singleton.playerController.playerHealth.shotCounter);
    }

    public void UpdateCounterText(int shotCounter)
    {
        counterText.text = shotCounter.ToString();
    }
}
