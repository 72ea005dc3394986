/*
 * On disable, deactivates every descendant returned by GetComponentsInChildren and skips the first
 * entry, which is this object's own Transform.
 */
using UnityEngine;
public class AutoDisabler : MonoBehaviour
{
    void OnDisable()
    {
        int count = 0;
        foreach (var item in GetComponentsInChildren<Transform>())
        {
            if (count > 0)
                item.gameObject.SetActive(false);
            ++count;
        }
    }
}
