/*
 * Singleton that holds pairs of integer damages set in the inspector: for packs 1, 2 and 4, phased
 * and unphased, and for the lancer, plasma cannon, force missile and phoenix missile.
 */
using System;
using UnityEngine;

public class WeaponDamages : MonoBehaviour
{
    private static WeaponDamages _singleton;
    public static WeaponDamages Singleton
    {
        get => _singleton;
        private set
        {
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"WeaponDamages instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    private void Awake()
    {
        Singleton = this;
    }

    /// <summary>
    /// Serializable, so each pair shows up and can be edited in the inspector.
    /// </summary>
    [Serializable]
    public struct Damages
    {
        public int dmg1;
        public int dmg2;
    }
    public Damages pack1UnPhased;
    public Damages pack1Phased;
    public Damages pack2UnPhased;
    public Damages pack2Phased;
    public Damages pack4UnPhased;
    public Damages pack4Phased;

    public Damages lancer;

    public Damages plasmaCannon;

    public Damages forceMissile;

    public Damages phoenixMissile;
}
