/*
 * Each frame, for every child particle system, switches emission on and moves this object onto the
 * missile while the missile is active in the hierarchy, and switches emission off otherwise.
 */
using UnityEngine;

public class MissileTracker : MonoBehaviour
{
    public Transform missile;

    // Update is called once per frame
    void Update()
    {
        ParticleSystem[] parts = GetComponentsInChildren<ParticleSystem>();
        foreach(ParticleSystem p in parts)
        {
            ParticleSystem.EmissionModule em = p.emission;
            if (missile.gameObject.activeInHierarchy)
            {
                em.enabled = true;
                transform.position = missile.position;
            } else
            {
                em.enabled = false;
            }
        }
    }
}
