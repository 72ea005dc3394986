/*
 * On enable, turns the direct children on only in a practice wars arena and leaves them unchanged
 * elsewhere; on disable, turns them all off.
 */
using UnityEngine;
public class PracticeEnabler : MonoBehaviour
{
    void OnEnable()
    {
        if (ArenaPool.Singleton.IsPracticeWarsArena(NetworkManager.Singleton.playerController.config.info.location))
            Toggle(true);
    }
    
    void OnDisable()
    {
        Toggle(false);
    }

    void Toggle(bool toggle)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(toggle);
        }
    }
}
