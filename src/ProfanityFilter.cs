using UnityEngine;

/// <summary>
/// No members; it adds no behaviour when attached.
/// </summary>
public class ProfanityFilter : MonoBehaviour
{
}
