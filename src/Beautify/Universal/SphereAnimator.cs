/*
 * Keeps a rigidbody shuttling along z: below 2.5 it is pushed forward, above 8 it is pushed back,
 * and between the two no force is added, so momentum carries it across. The Rigidbody is looked up
 * once in Start, so it must be on the same GameObject.
 */
using UnityEngine;

namespace Beautify.Universal
{
    public class SphereAnimator : MonoBehaviour
    {
        Rigidbody rb;
        void Start()
        {
            rb = GetComponent<Rigidbody>();
        }

        void FixedUpdate()
        {

            if (transform.position.z < 2.5f)
            {
                rb.AddForce(Vector3.forward * 200f * Time.fixedDeltaTime);
            }
            else if (transform.position.z > 8f)
            {
                rb.AddForce(Vector3.back * 200f * Time.fixedDeltaTime);
            }
        }
    }
}
