/*
 * Spins its object about the world Y axis every frame at a steady rate.
 */
using UnityEngine;
using UnityEngine.Events;

public class FanRotator : MonoBehaviour
{
    private Transform thisTransform;
    public float speed = 90;

    private void Start()
    {
        thisTransform = GetComponent<Transform>();
    }

    private void Update()
    {

        // Multiplying by deltaTime makes speed degrees per second, so 90 is a quarter turn each
        // second.
        thisTransform.Rotate(0, speed * Time.deltaTime, 0, Space.World);
    }
}
