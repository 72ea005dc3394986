using UnityEngine;

/// <summary>
/// numColors is serialized but not read by any code.
/// </summary>
public class BaseEnabler : MonoBehaviour
{
    [SerializeField] private int numColors;
}
