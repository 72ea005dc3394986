/*
 * Keeps one shared instance whose children are tank models; SetTank shows only the chosen tank's
 * child and grabs the player tank's Rigidbody. Once isActive is set, each frame the shown model
 * copies that body's pose. SetTank must run before activation, as LateUpdate reads the stored
 * body.
 */
using UnityEngine;

public class SelfFollower : MonoBehaviour
{
    // State Flag
    public bool isActive = false;

    // Transform
    public Transform currentTank;

    // Other
    private Rigidbody _tankRb;

    private static SelfFollower _singleton;

    public static SelfFollower Singleton
    {
        get => _singleton;
        private set
        {
            // The first instance wins; a later one has its component destroyed and the stored
            // instance is kept.
            if (_singleton == null)
            {
                _singleton = value;
            }
            else if (_singleton != value)
            {
                Debug.Log($"{nameof(SelfFollower)} instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    private void Awake()
    {
        Singleton = this;
    }

    private void LateUpdate()
    {
        if (isActive)
        {
            // Copied in LateUpdate so the pose follows the body after that frame's updates.
            currentTank.position = _tankRb.position;
            currentTank.rotation = _tankRb.rotation;
        }
    }

    public void SetTank()
    {
        _tankRb = NetworkManager.Singleton.playerController.playerTank.transform.GetComponent<Rigidbody>();
        var currentTankId = NetworkManager.Singleton.playerController.tankSelector.currentTankId;
        // Child index must match the tank id, e.g. id 2 shows the third child and hides the rest.
        for (var i = 0; i < transform.childCount; i++)
        {
            var state = i == currentTankId;
            transform.GetChild(i).gameObject.SetActive(state);
            if (state)
            {
                currentTank = transform.GetChild(i);
            }
        }
    }
}
