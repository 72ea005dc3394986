/*
 * Declares a MonoBehaviour with no members, so attaching it adds no behaviour.
 */
using UnityEngine;

namespace Enviro
{
    public class EnviroMirrorPlayer : MonoBehaviour
    {
        
    }
}
