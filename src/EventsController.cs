/*
 * Holds the server-announced weapon event (id, arena location and float parameters) and applies it
 * by scaling the speed and force of one weapon type, on its prefab and on every pooled copy under
 * its holder. Start records the prefabs' own values as defaults. SetEvent multiplies those
 * defaults by the event's multipliers, and ResetAll writes the defaults back. The network handler
 * decodes each update and then applies it or restores defaults, depending on whether the local
 * player is in the event's location.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Riptide;

public class EventsController : MonoBehaviour
{
    private static EventsController _singleton;
    /// <summary>
    /// The first instance to run Awake is kept. A later, different instance has only this component
    /// destroyed.
    /// </summary>
    public static EventsController Singleton
    {
        get => _singleton;

        private set
        {
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"EventsController instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    public int currentEventId;
    public int currentEventLocation;
    /// <summary>
    /// The layout depends on the event id, as noted in SetEvent. Only entries 2 and 3, the
    /// multipliers, are read.
    /// </summary>
    public List<float> currentEventParams;

    [Header("Phoenix Missiles")]
    public GameObject m_phoenixMissileFab;
    public GameObject w_phoenixMissiles;
    public float defaultPhoenixSpeed;
    public float defaultPhoenixPower;
    
    [Header("Impulse Missiles")]
    public GameObject m_forceMissileFab;
    public GameObject w_impulseMissiles;
    public float defaultImpulseSpeed;
    public float defaultImpulsePower;
    
    [Header("PK4 Laser")]
    public GameObject m_PK4Fab;
    public GameObject w_PK4Lasers;
    public float defaultPK4Speed;

    private void Awake()
    {
        Singleton = this;
    }

    void Start()
    {
        // Defaults are read from the prefabs here, before any event writes to them. SetEvent
        // scales these saved values, so applying an event twice doesn't compound: a default speed
        // of 40 with multiplier 1.5 gives 60 each time.
        currentEventParams = new List<float>();

        defaultImpulseSpeed = m_forceMissileFab.GetComponent<ShotBehavior>().speed;
        defaultImpulsePower = m_forceMissileFab.GetComponent<ShotBehavior>().force;

        defaultPhoenixSpeed = m_phoenixMissileFab.GetComponent<ShotBehavior>().speed;
        defaultPhoenixPower = m_phoenixMissileFab.GetComponent<ShotBehavior>().force;

        defaultPK4Speed = m_PK4Fab.GetComponent<ShotBehavior>().speed;
    }

    /// <summary>
    /// True only for a nonzero event id whose location matches the local player's location.
    /// </summary>
    public bool InEvent()
    {
        return ((Singleton.currentEventId > 0) && (Singleton.currentEventLocation == NetworkManager.Singleton.playerController.config.info.location));
    }

    /// <summary>
    /// Ids 1 to 3 each change one weapon, id 0 restores all defaults, and any other id changes
    /// nothing. Ids 1 and 3 read params[2] and params[3], and id 2 reads only params[2], so the
    /// list needs at least four or three entries.
    /// </summary>
    public void SetEvent()
    {
        if (currentEventId == 0)
        { 
            ResetAll();
        }
        else if (currentEventId == 1)
        {
            // Impulse, params = [speed, powerup, speedMult, powMult]
            float speed = Singleton.defaultImpulseSpeed * Singleton.currentEventParams[2];
            float power = Singleton.defaultImpulsePower * Singleton.currentEventParams[3];
            Singleton.m_forceMissileFab.GetComponent<ShotBehavior>().speed = speed;
            Singleton.m_forceMissileFab.GetComponent<ShotBehavior>().force = power;
            // The true argument includes inactive pooled copies, so missiles fired later carry the
            // new values as well.
            ShotBehavior[] impulseMissiles = Singleton.w_impulseMissiles.GetComponentsInChildren<ShotBehavior>(true);
            foreach (var missile in impulseMissiles)
            {
                missile.speed = speed;
                missile.force = power;
            }
        }
        else if (currentEventId == 2)
        {
            // PK4, params = [speed, powerup, speedMult]
            float speed = Singleton.defaultPK4Speed * Singleton.currentEventParams[2];
            Singleton.m_PK4Fab.GetComponent<ShotBehavior>().speed = speed;
            ShotBehavior[] PK4lasers = Singleton.w_PK4Lasers.GetComponentsInChildren<ShotBehavior>(true);
            foreach (var laser in PK4lasers)
                laser.speed = speed;
        }
        else if (currentEventId == 3)
        {
            // Phoenix, params = [speed, powerup, speedMult, powerMult]
            float speed = Singleton.defaultPhoenixSpeed * Singleton.currentEventParams[2];
            float power = Singleton.defaultPhoenixPower * Singleton.currentEventParams[3];
            Singleton.m_phoenixMissileFab.GetComponent<ShotBehavior>().speed = speed;
            Singleton.m_phoenixMissileFab.GetComponent<ShotBehavior>().force = power;
            ShotBehavior[] phoenixMissiles = Singleton.w_phoenixMissiles.GetComponentsInChildren<ShotBehavior>(true);
            foreach (var missile in phoenixMissiles)
            {
                missile.speed = speed;
                missile.force = power;
            }
        }
    }

    /// <summary>
    /// Writes the Start defaults to the three prefabs and to all their pooled copies, active or
    /// not.
    /// </summary>
    public void ResetAll()
    {
        // Impulse    
        Singleton.m_forceMissileFab.GetComponent<ShotBehavior>().speed = Singleton.defaultImpulseSpeed;
        Singleton.m_forceMissileFab.GetComponent<ShotBehavior>().force = Singleton.defaultImpulsePower;
        ShotBehavior[] impulseMissiles = Singleton.w_impulseMissiles.GetComponentsInChildren<ShotBehavior>(true);
        foreach (var missile in impulseMissiles)
        {
            missile.speed = Singleton.defaultImpulseSpeed;
            missile.force = Singleton.defaultImpulsePower;
        }
        // Phoenix
        Singleton.m_phoenixMissileFab.GetComponent<ShotBehavior>().speed = Singleton.defaultPhoenixSpeed;
        Singleton.m_phoenixMissileFab.GetComponent<ShotBehavior>().force = Singleton.defaultPhoenixPower;
        ShotBehavior[] phoenixMissiles = Singleton.w_phoenixMissiles.GetComponentsInChildren<ShotBehavior>(true);
        foreach (var missile in phoenixMissiles)
        {
            missile.speed = Singleton.defaultPhoenixSpeed;
            missile.force = Singleton.defaultPhoenixPower;
        }
        // PK4
        Singleton.m_PK4Fab.GetComponent<ShotBehavior>().speed = Singleton.defaultPK4Speed;
        ShotBehavior[] PK4lasers = Singleton.w_PK4Lasers.GetComponentsInChildren<ShotBehavior>(true);
        foreach (var laser in PK4lasers)
            laser.speed = Singleton.defaultPK4Speed;
    }

    [MessageHandler((ushort)ServerToClientId.eventIdUpdated)]
    static void EventIdUpdate(Riptide.Message message)
    {
        // Reads a bit-packed update: 4 bits of event id (0 to 15), 7 bits of location (0 to 127),
        // 3 bits of parameter count (0 to 7), then that many floats. Reads must keep this order
        // and these widths to match the sender's layout.
        message.GetBits(4, out uint newEvent);
        Singleton.currentEventId = (int)newEvent;

        message.GetBits(7, out uint location);
        Singleton.currentEventLocation = (int)location;

        // Cleared first so that parameters from an older event don't linger.
        Singleton.currentEventParams.Clear();
        message.GetBits(3, out uint count);
        for (int i = 0; i < count; i++)
        {
            Singleton.currentEventParams.Add(message.GetFloat());
        }
        // The weapons take the event only in its arena; ArenaUI applies it on entering that arena.
        if (Singleton.InEvent())
            Singleton.SetEvent();
        else
            Singleton.ResetAll();
    }
}
