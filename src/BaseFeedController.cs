using UnityEngine;

/// <summary>
/// A base: ticks its drones and feeds or drains the local tank's battery nearby. PowerController
/// ticks it every fixed step. The gold base's objects are switched with the golden flag event.
/// </summary>
public class BaseFeedController : MonoBehaviour
{
    [Header("Base Info")]
    // 1 to 4 for the colour bases in child order, 5 for the gold base.
    public int baseColor;

    private DroneGun[] _droneGuns;
    // Set when the base or its objects are switched on: drones switched on in this step have not run Start yet (it
    // runs before the next step), so none is ticked until then.
    private bool _switchedOn;

    private void Awake()
    {
        // Inactive drones are included, so the gold base's drones are found while its event is off.
        _droneGuns = GetComponentsInChildren<DroneGun>(true);
    }

    private void OnEnable()
    {
        _switchedOn = true;
    }

    /// <summary>
    /// Drones run here rather than on their own FixedUpdate. Then the base feed flags are set on the
    /// local tank's PowerController; they last one step.
    /// </summary>
    public void ManagedFixedUpdate()
    {
        foreach (DroneGun droneGun in _droneGuns)
        {
            // Drones switched off with the base's objects neither shoot nor feed.
            if (droneGun.gameObject.activeInHierarchy && !_switchedOn)
                droneGun.ManagedFixedUpdate();
        }
        _switchedOn = false;

        // Distances fills arenaBase for the four colour bases only, so the gold base has no base
        // feed.
        if (baseColor > 4)
            return;

        Controller playerController = NetworkManager.Singleton.playerController;
        float dSqr = Distances.Singleton.arenaBase[baseColor - 1].distanceSqr3d;
        // Same shape as the drone feed: the outer radius only counts for the extended feed.
        if (dSqr < GameParams.baseFeedRadiusExtended)
        {
            bool isPlayerColor = baseColor == playerController.config.color.colorId;
            if (playerController.tankModules.feedDoubler && isPlayerColor)
            {
                playerController.playerPower.inExtendedBaseFeed = true;
                playerController.playerPower.inPositiveBaseFeed = true;
            }
            else if (dSqr < GameParams.baseFeedRadius)
            {
                if (isPlayerColor)
                    playerController.playerPower.inPositiveBaseFeed = true;
                else
                    playerController.playerPower.inNegativeBaseFeed = true;
            }
        }
    }

    /// <summary>
    /// Shows or hides every child (the flag, child 0, and the drones). The base itself stays active,
    /// since it is found with GameObject.Find.
    /// </summary>
    public void ToggleObjects(bool on)
    {
        _switchedOn |= on;
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(on);
        }
    }
}
