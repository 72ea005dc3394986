/*
 * Each frame sets this object's world rotation to its starting rotation times the inverse of the
 * parent Rigidbody's rotation.
 */
using UnityEngine;

public class InvertRotation : MonoBehaviour
{
    private Rigidbody _rb;
    private Quaternion _baseRot;

    private void Start()
    {
        _rb = GetComponentInParent<Rigidbody>();
        _baseRot = transform.rotation;
    }

    private void Update()
    {
        transform.rotation = _baseRot * Quaternion.Inverse(_rb.rotation);
    }
}
