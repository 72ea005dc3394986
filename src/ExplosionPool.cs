/*
 * Keeps one object pool per child and spawns pooled effects by child index, returning each one to
 * its pool after the effect's own lifetime. Start builds the pool list from the children in
 * hierarchy order, so object ids map directly to child positions.
 */
using System.Collections.Generic;
using UnityEngine;

public class ExplosionPool : MonoBehaviour
{
    // singleton
    private static ExplosionPool _singleton;

    public static ExplosionPool Singleton
    {
        get => _singleton;
        private set
        {
            if (_singleton == null)
            {
                _singleton = value;
            }
            else if (_singleton != value)
            {
                Debug.Log($"ExplosionPool instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }
    
    // variables
    [SerializeField] private List<ObjectPoolManager> objectPoolManagers;

    // Lifecycle
    private void Awake()
    {
        Singleton = this;
    }

    private void Start()
    {
        var children = transform.childCount;

        objectPoolManagers = new List<ObjectPoolManager>();
        
        for (int i = 0; i < children; i++)
        {
            var objectPoolManager = transform.GetChild(i).GetComponent<ObjectPoolManager>();

            objectPoolManagers.Add(objectPoolManager);
        }
    }

    /// <summary>
    /// Takes an instance from pool objectId, places it, stamps the originating client id (0 by
    /// default) and schedules its return after ObjectBehavior.lifetime as a coroutine on this
    /// component.
    /// </summary>
    public void SpawnObject(ushort objectId, Vector3 spawnPosition, ushort fromClientId = 0)
    {
        var spawnedObject = objectPoolManagers[objectId].pool.Get();
        spawnedObject.transform.position = spawnPosition;
        var objectBehavior = spawnedObject.GetComponent<ObjectBehavior>();
        objectBehavior.fromClientId = fromClientId;
        StartCoroutine(objectPoolManagers[objectId].ReturnToPoolAfterTime(spawnedObject, objectBehavior.lifetime));
    }
}
