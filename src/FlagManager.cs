using UnityEngine;

/// <summary>
/// A base's flag. It stays a child of its base (Distances and the flag reset find it there); while
/// carried it follows the carrier's tank.
/// </summary>
public class FlagManager : MonoBehaviour
{
    [Header("Flag Info")]
    public int colorId;
    public Vector3 carryOffset;

    private PlayerManager _carrier;

    private void Awake()
    {
        // The base's colour: 1 to 4, and 5 for the golden flag.
        colorId = GetComponentInParent<BaseFeedController>().baseColor;
    }

    private void LateUpdate()
    {
        if (_carrier != null)
            transform.position = _carrier.tankObject.transform.position + carryOffset;
    }

    public void AttachFlagToPlayer(ushort clientId)
    {
        Controller playerController = NetworkManager.Singleton.playerController;
        // The local player is not looked up in the pool, as in the flag reset handler.
        if (clientId == NetworkManager.Singleton.client.Id)
        {
            _carrier = playerController.config;
            _SetHoldingFlag(colorId);
        }
        else
        {
            _carrier = PlayerPool.Singleton.players[clientId];
        }
    }

    /// <summary>
    /// Back on its base at the local origin raised by 0.1, as the arena entry places a flag at home.
    /// </summary>
    public void Reset()
    {
        if (_carrier == NetworkManager.Singleton.playerController.config)
        {
            _SetHoldingFlag(0);
        }
        _carrier = null;
        transform.localPosition = new Vector3(0, 0.1f, 0);
    }

    void _SetHoldingFlag(int flagColorId)
    {
        Controller playerController = NetworkManager.Singleton.playerController;
        playerController.holdingFlagColorId = flagColorId;
        // The flag holder icon takes the held flag's colour.
        if (ModulesUI.Singleton != null)
        {
            ModulesUI.Singleton.ToggleFlagHolderColor(playerController.tankModules.flagHolderEnabled);
        }
    }
}
