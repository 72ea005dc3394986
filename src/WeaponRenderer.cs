/*
 * Hides every renderer under this object, including inactive ones, each time it is enabled. It
 * turns them back on once this object is farther from the player's tank than a squared distance
 * threshold.
 */
using UnityEngine;

public class WeaponRenderer : MonoBehaviour
{
    private Renderer[] renderers;
    [SerializeField] bool rendering = false;
    public float minRenderingDistSqr;
    [SerializeField] float dr;

    void OnEnable()
    {
        rendering = false;
        _ToggleVisible(false);
    }

    private void OnDisable()
    {
        rendering = false;
    }

    private void Awake()
    {
        renderers = GetComponentsInChildren<Renderer>(true);
    }

    // Update is called once per frame
    void Update()
    {
        if (!rendering)
        {
            Vector3 visionVec = transform.position - NetworkManager.Singleton.playerController.playerTank.transform.position;
            dr = visionVec.sqrMagnitude;
            // The comparison uses squared distance, so to show the renderers beyond 10 units set
            // minRenderingDistSqr to 100. Once shown, they stay on until the object is enabled
            // again.
            if (dr > minRenderingDistSqr)
            {
                _ToggleVisible(true);
            }
        }
    }

    private void _ToggleVisible(bool toggle)
    {
        rendering = toggle;
        foreach (Renderer rend in renderers)
        {
            rend.enabled = toggle;
        }
    }
}
