/*
 * Tints this object's mesh once, on enable, with the parent player's tank color.
 */
using UnityEngine;

public class PlayerRendererBasic : MonoBehaviour
{
    void OnEnable()
    {
        PlayerManager player = GetComponentInParent<PlayerManager>();
        GetComponent<MeshRenderer>().material.color = ColorConversion.getRGBTankColor(player.color.colorId);
    }
}
