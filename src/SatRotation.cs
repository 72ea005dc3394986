/*
 * Spins this object about its local Y axis at rotateSpeed degrees per second.
 */
using UnityEngine;

public class SatRotation : MonoBehaviour
{
    public float rotateSpeed;


    void FixedUpdate()
    {
        transform.Rotate(0, rotateSpeed * Time.deltaTime, 0);
    }
}
