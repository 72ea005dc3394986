/*
 * Whenever this object is enabled, turns its direct children on only in an Impulse Wars arena and
 * off otherwise; disabling it turns them all off.
 */
using UnityEngine;
public class ArenaImpulsePartsEnabler : MonoBehaviour
{
    void OnEnable()
    {
        int loc = NetworkManager.Singleton.playerController.config.info.location;
        Toggle(ArenaPool.Singleton.IsImpulseWarsArena(loc));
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
