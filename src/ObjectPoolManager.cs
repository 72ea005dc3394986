using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

public class ObjectPoolManager : MonoBehaviour
{

    public GameObject m_Prefab;
    public ObjectPool<GameObject> pool;

    public int poolSize;
    public int maxSize;

    public ObjectBehavior m_ObjectBehavior;
    // Start is called before the first frame update
    public virtual void Start()
    {
        // initialize pool
        maxSize = (poolSize > 0) ? poolSize : 100; // if set to zero, 100 is default limit
        // poolSize serves as both the starting capacity and, when above zero, the cap. With 0 the
        // pool starts empty and keeps at most 100 idle objects. Objects released beyond the cap go
        // to DestroyObject.
        Init();

        // give ObjectBehavior script access to self
        m_ObjectBehavior = m_Prefab.transform.GetComponent<ObjectBehavior>();
    }

    private void Init()
    {



        // Collection checks will throw errors if we try to release an item that is already in the pool.
        pool = new ObjectPool<GameObject>(SpawnObject, GetObject, ReturnObject, DestroyObject, true, poolSize, maxSize);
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

        obj.SetActive(false);
    }

    public void ReturnAllObjects()
    {
        // This builds a new, empty pool and releases every pooled object into it, active or idle.
        Init();
        for (int i = 0; i < transform.childCount; i++)
        {
            pool.Release(transform.GetChild(i).gameObject);
        }
    }

    private void DestroyObject(GameObject obj)
    {
        Destroy(obj);
    }

    public void ClearPool()
    {
        // Destroys every pooled object, however many were made, and builds a new, empty pool so
        // that Get makes new ones.
        for (int i = 0; i < transform.childCount; i++)
        {
            Destroy(transform.GetChild(i).gameObject);
        }
        Init();

    }


    public IEnumerator ReturnToPoolAfterTime(GameObject obj, float lifetime)
    {
        // returns objects to pool after being disabled for lifetime
        float counter = 0;

        // Time.deltaTime is scaled, so the countdown stops while Time.timeScale is 0.
        while (counter < lifetime)
        {
            counter += Time.deltaTime;
            yield return null;

        }

        // Collection checks are on, so releasing an object that is already in the pool throws.
        pool.Release(obj);
    }

}
