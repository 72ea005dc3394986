/*
 * When the local player's tank enters this trigger with its teleport timer below zero, and the
 * portal's colorId matches the player's color, the tank jumps to half a unit above link and stops
 * moving. colorId also picks the visible child marker and tints the material.
 */
using UnityEngine;

public class TeleportController : MonoBehaviour
{
    public Transform link;

    public ushort colorId;
    
    private float teleTimer;

    private void OnEnable()
    { 
        // Only the child at index colorId stays active; an id of 5 or more hides all five.
        for (int j = 0; j < 5; j++)
        {
            transform.GetChild(0).GetChild(j).gameObject.SetActive(j == colorId);
        }
    }

    private void Start()
    {
        Material material = transform.GetComponent<Renderer>().materials[0];
        material.color = ColorConversion.getRGBColor(colorId);
        transform.GetComponent<Renderer>().materials[0] = material;
        transform.GetComponent<Renderer>().materials[0].SetColor("_EmissionColor", material.color);
    }

    private void OnTriggerEnter(Collider col)
    {
        //could be asteroid, grapple target etc. 

        Controller controller = col.gameObject.GetComponentInParent<Controller>();
        if (controller != null)
        {
            if (controller.teleportTimer < 0 && colorId == NetworkManager.Singleton.playerController.config.color.colorId)
            {
                controller.teleportTimer = 5;
                NetworkManager.Singleton.playerController.playerTank.transform.position = link.position + new Vector3(0, .5f, 0);
                NetworkManager.Singleton.playerController.playerMovement.StopMovement();
            }
        }
    }
}
