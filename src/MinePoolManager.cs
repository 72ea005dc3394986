/*
 * Creates a fixed list of inactive mine objects in Awake and hands them out by index: Get
 * activates one, and returning it deactivates it. Each object is stamped with its manager's
 * sibling index as colorId, so the managers' order under their parent sets the color.
 */
using System.Collections.Generic;
using UnityEngine;

public class MinePoolManager : MonoBehaviour
{
    [Header("Object Inputs")]
    public GameObject m_MineBehavior;

    public bool isDetno = false;

    [Header("Pool Inputs")]
    public int mineType;
    [SerializeField] int _poolCount;
    public List<GameObject> pool;

    void Awake()
    {
        // Only types 0 and 3 get a size here, 300 and 80. Other types keep the serialized
        // _poolCount.
        switch (mineType)
        {
            case 0:
                _poolCount = 300;
                break;
            case 3:
                _poolCount = 80;
                break;
            default:
                break;
        }

        InitPool();
    }

    public void ClearPool()
    {
        for (int i = 0; i < _poolCount; i++)
        {
            Destroy(transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Objects are never removed from the list, so an index stays valid for the manager's whole
    /// lifetime.
    /// </summary>
    public GameObject Get(int index)
    {
        GameObject _mineObj = pool[index];
        _mineObj.SetActive(true);
        return _mineObj;
    }

    public void ReturnAll()
    {
        for (int i = 0; i < _poolCount; i++)
        {
            ReturnIndexToPool(i);
        }
    }

    public void ReturnIndexToPool(int index)
    {
        pool[index].SetActive(false);
    }

    public void InitPool()
    {
        pool = new List<GameObject>(_poolCount);
        for (int i = 0; i < _poolCount; i++)
        {
            GameObject _mine = SpawnObject();
            _mine.SetActive(false);
            pool.Add(_mine);
        }
    }

    GameObject SpawnObject()
    {
        GameObject _mineGO = Instantiate(m_MineBehavior, Vector3.zero, Quaternion.identity, transform);
        _mineGO.GetComponent<MineBehavior>().colorId = transform.GetSiblingIndex();
        return _mineGO;
    }
}
