using UnityEngine;

/// <summary>
/// A recon (reload) station: owns its colour, the state of its gun and of a capture, and feeds or
/// drains the local tank's battery nearby. PowerController ticks it every fixed step.
/// </summary>
public class BaseConController : MonoBehaviour
{
    [Header("Station Info")]
    public int colorId;
    // A team's own base station: it cannot be captured (MovementController).
    public bool baseStation;
    public bool gunActive;

    [Header("Capture Info")]
    public bool isBeingCaptured;
    public uint lastCapturedTick;

    /// <summary>
    /// Sets the con feed flags on the local tank's PowerController; they last one step. Only a
    /// station with a live gun and an owner (colour above 0) feeds: its own team gains within
    /// reconFeedRadius (the wider radius and a doubled feed with feedDoubler), others are drained.
    /// </summary>
    public void ManagedFixedUpdate()
    {
        if (!gunActive || colorId == 0)
            return;

        Controller playerController = NetworkManager.Singleton.playerController;
        // Distances fills recon in the child order of the stations parent.
        float dSqr = Distances.Singleton.recon[transform.GetSiblingIndex()].distanceSqr3d;
        bool isPlayerColor = colorId == playerController.config.color.colorId;
        if (playerController.tankModules.feedDoubler && isPlayerColor)
        {
            if (dSqr < GameParams.reconFeedRadiusWithDoubler)
            {
                playerController.playerPower.inExtendedConFeed = true;
                playerController.playerPower.inPositiveConFeed = true;
            }
        }
        else if (dSqr < GameParams.reconFeedRadius)
        {
            if (isPlayerColor)
                playerController.playerPower.inPositiveConFeed = true;
            else
                playerController.playerPower.inNegativeConFeed = true;
        }
    }

    /// <summary>
    /// The station's ceiling and wall materials follow the new colour; ColorController reads
    /// colorId on its own every frame.
    /// </summary>
    public void SetColor(ushort color)
    {
        colorId = color;

        foreach (MaterialsController materials in GetComponentsInChildren<MaterialsController>())
        {
            materials.SetMaterials();
        }
    }

    public void ToggleGunActive(bool active)
    {
        gunActive = active;
        GetComponentInChildren<ReconGun>().ToggleGun(active);
    }

    /// <summary>
    /// The gun was shot down: it explodes and is hidden until ToggleGunActive(true) replaces it.
    /// </summary>
    public void Destroyed()
    {
        gunActive = false;
        GetComponentInChildren<ReconGun>().DestroyedAnimation();
    }
}
