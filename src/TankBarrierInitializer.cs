/*
 * On each enable, switches off the one barrier collider whose child index matches the local
 * player's color and switches the others on.
 */
using UnityEngine;

public class TankBarrierInitializer : MonoBehaviour
{

    private void OnEnable()
    {

        // Disable mesh collider with same color
        int colorId = NetworkManager.Singleton.playerController.config.color.colorId - 1;
        for (int i = 0; i < transform.childCount; i ++)
        {
            MeshCollider collider = transform.GetChild(i).GetChild(0).GetComponent<MeshCollider>();

            // Color 1 maps to child 0.
            collider.enabled = colorId != i;
         
        }

    }



}
