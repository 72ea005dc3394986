/*
 * Pools one mine type under this transform and links server mine ids to local mines. mineIdMapping
 * maps each server id to a child index, where -1 means no live mine. Sweep and Trigger resolve
 * that index, call the child's MineBehavior and clear the entry. Update sends pending trigger ids
 * and applies damage, and FixedUpdate applies force and deact time; each accumulator is zeroed
 * after use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

public class MinePoolManager_v2 : MonoBehaviour
{
    [Header("Object Inputs")]
    public GameObject m_MinePrefab;
    [SerializeField]
    public ushort mineType;
    public ObjectPool<GameObject> pool;
    [SerializeField]
    private int poolSize;

    [Header("Pool Inputs")]
    public Dictionary<ushort, int> mineIdMapping; //mapping between the server mineId and the local mineId

    [Header("Trigger List")]
    public uint lastTriggerTick;
    public int lastTriggerCount;
    public List<ushort> triggerList;

    [Header("Trigger Accumulations")]
    public float armorDamage;
    public float shieldsDamageFront;
    public float shieldsDamageRear;
    public Vector3 forceAmount;
    public Vector3 torquePoint;
    public float deactTime;

    private void Awake()
    {
        poolSize = 300;

        // The mine type comes from this object's sibling order. Types 1 and 2 get a pool of 150,
        // type 3 gets 80, and every other type keeps 300.
        mineType = (ushort)transform.GetSiblingIndex();
        if (mineType == 1 || mineType == 2)
        {
            poolSize = poolSize / 2;
        }
        if (mineType == 3)
        {
            poolSize = 80;
        }

        // collectionCheck is on, and default capacity and max size both equal poolSize. Unity's
        // pool throws when an object already in the pool is released again.
        pool = new ObjectPool<GameObject>(SpawnObject, GetObject, ReturnObject, null, true, poolSize, poolSize);

        mineIdMapping = new Dictionary<ushort, int>();
        triggerList = new List<ushort>();
    }

    private void FixedUpdate()
    {
        if (forceAmount != Vector3.zero)
        {
            Debug.LogFormat(">> Applying mine force of:{0}",forceAmount);
            // Offsets of magnitude up to 1 are scaled to unit length, so (0.3,0,0.4), with
            // magnitude 0.5, becomes (0.6,0,0.8); a zero offset stays zero.
            Vector3 rotPoint = torquePoint.magnitude > 1 ? torquePoint : torquePoint.normalized;
            NetworkManager.Singleton.playerController.tankProps.rigidBody.AddForce(forceAmount, ForceMode.Impulse);
            // Roll and pitch torque scale with the offset's x and z times the force's vertical
            // part, so a purely horizontal force adds no torque.
            NetworkManager.Singleton.playerController.tankProps.rigidBody.AddRelativeTorque(Vector3.forward * rotPoint.x * forceAmount.y);
            NetworkManager.Singleton.playerController.tankProps.rigidBody.AddRelativeTorque(Vector3.right * rotPoint.z * forceAmount.y);
            NetworkManager.Singleton.playerController.groundedTimer = 0;
            NetworkManager.Singleton.playerController.groundedTurningTimer = 0;
            NetworkManager.Singleton.playerController.tankProps.rigidBody.linearDamping = 0;
            NetworkManager.Singleton.playerController.tankProps.tankPhysics.dynamicFriction = 0;
            forceAmount = Vector3.zero;
            torquePoint = Vector3.zero;
        }

        if (deactTime > 0)
        {
            NetworkManager.Singleton.playerController.deactTimer += deactTime;
            deactTime = 0;
        }
    }

    private void Update()
    {
        int count = triggerList.Count;
        if (count > 0)
        {
            // Resends when more than 30 ticks have passed since the last send, or when the list
            // grew since the previous frame. For example, a send at tick 100 repeats at tick 131.
            if (NetworkManager.Singleton.ServerTick - lastTriggerTick > 30 || count > lastTriggerCount)
            {
                MinePool.Singleton.SendTriggerRequest(mineType, triggerList);
                lastTriggerTick = NetworkManager.Singleton.ServerTick;
            }
        }
        lastTriggerCount = count;

        if (armorDamage>0)
        {
            NetworkManager.Singleton.playerController.playerHealth.currentArmorHealthCombined -= armorDamage;
            armorDamage = 0;
        }

        if (shieldsDamageFront > 0)
        {
            NetworkManager.Singleton.playerController.playerHealth.shields.front -= shieldsDamageFront;
            shieldsDamageFront = 0;
        }

        if (shieldsDamageRear > 0)
        {
            NetworkManager.Singleton.playerController.playerHealth.shields.back -= shieldsDamageRear;
            shieldsDamageRear = 0;
        }
    }

    public void AssignMapping(ushort globalMineId, int localMineId)
    {

        mineIdMapping[globalMineId] = localMineId;
    }

    private void _ResetMine(ushort globalMineId)
    {
        mineIdMapping[globalMineId] = -1;

        int index = triggerList.IndexOf(globalMineId);
        if (index > -1)
        {
            triggerList.RemoveAt(index);
        }
    }

    /// <summary>
    /// The dictionary indexer means globalMineId must already be a key. A value of -1 means the
    /// mine is already consumed, and the call does nothing.
    /// </summary>
    public void Sweep(ushort globalMineId, ushort fromClientId)
    {
        int localMineId = mineIdMapping[globalMineId];
        Debug.LogFormat(">> Attempting to sweep || mineType:{0}, globalMineId:{1}, localMineId:{2}", mineType, globalMineId, localMineId);
        if (localMineId > -1)
        {
            transform.GetChild(localMineId).gameObject.GetComponent<MineBehavior>().Sweep(fromClientId);
            _ResetMine(globalMineId);
        }
    }

    public void Trigger(ushort globalMineId)
    {
        int localMineId = mineIdMapping[globalMineId];
        Debug.LogFormat(">> Attempting to trigger || mineType:{0}, globalMineId:{1}, localMineId:{2}", mineType, globalMineId, localMineId);
        if (localMineId > -1)
        {
            transform.GetChild(localMineId).gameObject.GetComponent<MineBehavior>().TriggerMine();
            _ResetMine(globalMineId);
        }
    }

    /// <summary>
    /// Pool callbacks: new mines are parented to this transform, which makes the child index the
    /// local id, and get and release only toggle active state.
    /// </summary>
    private GameObject SpawnObject()
    {
        return Instantiate(m_MinePrefab, transform);
    }

    private void GetObject(GameObject obj)
    {
        obj.SetActive(true);
    }

    private void ReturnObject(GameObject obj)
    {
        obj.SetActive(false);
    }

    /// <summary>
    /// Type 3 keys its mapping by the owner's client id and other types by the mine's own id, so
    /// type 3 keeps at most one entry per client.
    /// </summary>
    public void ReturnFromClientId(ushort fromClientId)
    {
        for(int i=0;i<transform.childCount;i++)
        {
            GameObject mineObj = transform.GetChild(i).gameObject;
            MineBehavior mineObjScript = mineObj.GetComponent<MineBehavior>();
            if (mineObjScript.ownerClientId == fromClientId)
            {
                mineIdMapping[mineType == 3 ? fromClientId : mineObjScript.mineId] = -1; //resets id back to -1 before releasing
                if (mineObj.activeInHierarchy)
                {
                    pool.Release(mineObj);
                }
            }
        }
    }

    public void ReturnAll()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            GameObject mineObj = transform.GetChild(i).gameObject;
            if (mineObj.activeInHierarchy)
            {
                pool.Release(mineObj);
            }
        }
        triggerList.Clear();
        mineIdMapping.Clear();
    }

    /// <summary>
    /// Must be started as a coroutine. It counts scaled frame time, so a time scale of zero holds
    /// the release back.
    /// </summary>
    public IEnumerator ReturnToPoolAfterTime(GameObject obj, float lifetime)
    {
        float counter = 0;

        while (counter < lifetime)
        {
            counter += Time.deltaTime;
            yield return null;
        }
        pool.Release(obj);
    }
}
