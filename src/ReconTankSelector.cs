using UnityEngine;

/// <summary>
/// Tank choice on the recon screen. ArenaUI puts the counter back to the first tank on every arena
/// entry.
/// </summary>
public class ReconTankSelector : MonoBehaviour
{
    public int tankCounter;
}
