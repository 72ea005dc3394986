using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

public class WeaponPoolManager : MonoBehaviour
{

    public GameObject m_Prefab;
    public ObjectPool<GameObject> pool;

    public int poolSize;

    public ShotBehavior m_ShotBehavior;

    // Start is called before the first frame update
    void Start()
    {
        // initialize pool
        int MaxSize = (poolSize > 0) ? poolSize : 100; // if set to zero, 100 is default limit
        // The initial capacity equals the cap. A poolSize of 0 starts empty with a cap of 100.
        pool = new ObjectPool<GameObject>(SpawnObject, GetObject, ReturnObject, DestroyObject, true, poolSize, MaxSize);

        // give ShotBehavior script access to self
        m_ShotBehavior = m_Prefab.transform.GetComponent<ShotBehavior>();
    }

    private GameObject SpawnObject()
    {

        return Instantiate(m_Prefab, transform);
    }

    private void GetObject(GameObject obj)
    {
        obj.SetActive(true);
    }

    private void ReturnObject(GameObject obj)
    {
        // Clears leftover motion so the next firing impulse starts from rest.
        obj.GetComponent<Rigidbody>().linearVelocity = Vector3.zero;
        obj.SetActive(false);
        // The prefab must have at least one child. It is reactivated here so a reused shot is
        // visible again.
        obj.transform.GetChild(0).gameObject.SetActive(true); // enables shot mesh+shadow for next return
    }


    private void DestroyObject(GameObject obj)
    {
        Destroy(obj);
    }


    /// <summary>
    /// Counts scaled frame time, so a paused game also pauses the return.
    /// </summary>
    public IEnumerator ReturnToPoolAfterTime(GameObject obj, float lifetime)
    {
        // returns objects to pool after being disabled for lifetime
        float counter = 0;

        while (counter < lifetime)
        {
            counter += Time.deltaTime;
            yield return null;

        }

        pool.Release(obj);

    }
}
