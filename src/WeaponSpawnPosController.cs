/*
 * Each frame, slides this object along local z by the parent's yaw using the fourth root of the
 * absolute cosine: 2 at yaw 0, 0.5 at yaw 90.
 */
using UnityEngine;

public class WeaponSpawnPosController : MonoBehaviour
{
    public Transform CameraHolder;

    void OnEnable()
    {
        CameraHolder = transform.parent;
    }

    void Start()
    {
        OnEnable();
    }

    // Update is called once per frame
    void Update()
    {
        float cos4 = Mathf.Pow(Mathf.Abs(Mathf.Cos(CameraHolder.localRotation.eulerAngles.y * Mathf.Deg2Rad)), 0.25f);
        transform.localPosition = new Vector3(0, 0, 1.5f * cos4 + 0.5f);
    }
}
