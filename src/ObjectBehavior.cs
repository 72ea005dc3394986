/*
 * Holds a lifetime and an owning client id for an object.
 */
using UnityEngine;

public class ObjectBehavior : MonoBehaviour
{
    [Header("Object Properties")]
    public float lifetime;
    public ushort fromClientId;
}
