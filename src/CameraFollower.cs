/*
 * Each LateUpdate, smoothly moves this camera toward the local player's tank camera while the
 * player is alive, and keeps a single instance through a static singleton. PlayerTransform is a
 * separate holder for a position and rotation that only its constructor and Set can change.
 */
using UnityEngine;

public class PlayerTransform
{
    public Vector3 Position { get; private set; }
    public Quaternion Rotation { get; private set; }

    public PlayerTransform(Vector3 position, Quaternion rotation)
    {
        this.Position = position;
        this.Rotation = rotation;
    }

    public void Set(Vector3 position, Quaternion rotation)
    {
        this.Position = position;
        this.Rotation = rotation;
    }
}

public class CameraFollower : MonoBehaviour
{
    public float smoothingFactor = 0.25f;
    private Transform playerTank;

    /// <summary>
    /// The first instance to register is kept; a later, different instance has its component
    /// destroyed.
    /// </summary>
    private static CameraFollower _singleton;
    public static CameraFollower Singleton
    {
        get => _singleton;
        private set
        {
            if (_singleton == null)
            {
                _singleton = value;
            }
            else if (_singleton != value)
            {
                Debug.Log($"CameraFollower instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    private void Awake()
    {
        Singleton = this;
    }

    private void OnEnable()
    {
        playerTank = NetworkManager.Singleton.playerController.tankProps.tankCamera.transform;
        smoothingFactor = UserPrefs.Singleton.userOptions.CameraSmoothing;
    }

    public void LateUpdate()
    {
        if (NetworkManager.Singleton.playerController.playerHealth.isAlive)
        {
            playerTank = NetworkManager.Singleton.playerController.tankProps.tankCamera.transform;

            // Each frame covers smoothingFactor of the remaining gap, so 0.25 moves 25% closer.
            // Because the Lerp is unclamped, values above 1 overshoot the target.
            transform.position = Vector3.LerpUnclamped(transform.position, playerTank.position, smoothingFactor);
            transform.rotation = Quaternion.SlerpUnclamped(transform.rotation, playerTank.rotation, smoothingFactor);

        }
    }
}
