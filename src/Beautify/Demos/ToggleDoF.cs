/*
 * On each left mouse click, reads the depth-of-field flag from the shared BeautifySettings and
 * overrides it with the opposite value.
 */
using UnityEngine;
using Beautify.Universal;

namespace Beautify.Demos
{
    public class ToggleDoF : MonoBehaviour
    {
        void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                bool doF = BeautifySettings.settings.depthOfField.value;
                BeautifySettings.settings.depthOfField.Override(!doF);
            }
        }

    }
}
