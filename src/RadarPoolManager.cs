/*
 * Creates a fixed number of prefab copies under this transform, parked at a far-off spawn point,
 * and hands them out by index. InitPool must run first: it sets the count and spawn point that the
 * other methods loop over.
 */
using System.Collections.Generic;
using UnityEngine;

public class RadarPoolManager : MonoBehaviour
{
    public GameObject m_Prefab;
    public List<GameObject> pool;
    private int _poolCount;
    private Vector3 _spawnLocation;

    public void ClearPool()
    {
        for (int i = 0; i < _poolCount; i++)
        {
            Destroy(transform.GetChild(i).gameObject);
        }
    }

    public GameObject Get(int index)
    {
        return pool[index];
    }

    public void InitPool(int poolCount)
    {
        // The spawn point must be set before SpawnObject runs, because each copy is created there.
        _spawnLocation = new Vector3(10000f, 10000f, 10000f);

        _poolCount = poolCount;
        pool = new List<GameObject>(poolCount);

        for (int i = 0; i < poolCount; i++)
        {
            pool.Add(SpawnObject());
        }
    }

    public void ResetLocations()
    {
        for (int i = 0; i < _poolCount; i++)
        {
            // Moving every copy back to the spawn point hides them until they are placed again.
            pool[i].transform.localPosition = _spawnLocation;
        }
    }

    GameObject SpawnObject()
    {
        return Instantiate(m_Prefab, _spawnLocation, Quaternion.identity, transform);
    }

    public void SetLocalScales(Vector3 newLocalScale)
    {
        for (int i = 0; i < _poolCount; i++)
        {
            pool[i].transform.localScale = newLocalScale;
        }
    }
}
