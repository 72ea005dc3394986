/*
 * Rolls its object about its local z axis at ten degrees per second, whatever the frame rate.
 */
using UnityEngine;

namespace Beautify.Universal
{
    public class CameraAnimator : MonoBehaviour
    {
        void Update()
        {
            transform.Rotate(new Vector3(0f, 0f, Time.deltaTime * 10f));
        }
    }
}
