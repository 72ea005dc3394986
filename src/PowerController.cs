/*
 * Keeps a tank's battery charge, feed rate and capacity, and forwards every change of the three to
 * BatteryUI when that singleton exists. Each physics tick it steps the recon-station and base
 * controllers gathered in OnEnable, applies each feed flag that is set, drains and charges the
 * battery, clamps the charge and then clears every flag. As a result, a flag counts only in a tick
 * in which something sets it again. Init sets the capacity from the tank's modules.
 */
using UnityEngine;

public class PowerController : MonoBehaviour
{
    public Controller controller;

    [Header("Battery Properties")]
    private float _currentBattery;
    private float _currentFeed;
    private float _maxBatteryCapacity;

    [Header("Current Feed Properties")]
    public bool inExtendedBaseFeed;
    public bool inPositiveBaseFeed;
    public bool inNegativeBaseFeed;
    public bool inExtendedConFeed;
    public bool inExtendedDroneFeed;
    public bool inPositiveConFeed;
    public bool inPositiveDroneFeed;
    public bool inNegativeConFeed;
    public bool inNegativeDroneFeed;



    [Header("Current Refs")]
    private BaseConController[] baseConControllers;
    private BaseFeedController[] baseFeedControllers;

    public float currentBattery
    {
        get => _currentBattery;
        set
        {
            _currentBattery = value;

            if (BatteryUI.Singleton != null)
            {
                BatteryUI.Singleton.SetCurrentBattery(value);
            }
        }
    }

    public float currentFeed
    {
        get => _currentFeed;
        set
        {
            _currentFeed = value;

            if (BatteryUI.Singleton != null)
            {
                BatteryUI.Singleton.SetCurrentFeed(value);
            }
        }
    }


    public float maxBatteryCapacity
    {
        get => _maxBatteryCapacity;
        set
        {
            _maxBatteryCapacity = value;

            if (BatteryUI.Singleton != null)
            {
                BatteryUI.Singleton.SetMaxBatteryCapacity(value);
            }
        }
    }

    /// <summary>
    /// Controllers are gathered once per enable, from the recon stations and from base index 0
    /// only, so ArenaPool.Singleton must already exist at that point.
    /// </summary>
    private void OnEnable()
    {
        baseConControllers = ArenaPool.Singleton.ArenaReconStations().GetComponentsInChildren<BaseConController>();
        baseFeedControllers = ArenaPool.Singleton.ArenaBases(0).GetComponentsInChildren<BaseFeedController>();
    }

    void FixedUpdate()
    {
        foreach (BaseConController conController in baseConControllers)
        {
            conController.ManagedFixedUpdate();
        }

        foreach (BaseFeedController feedController in baseFeedControllers)
        {
            feedController.ManagedFixedUpdate();
        }

        // currentFeed is not reset in this method, so in each tick a flag is set, its amount is
        // added or removed again and the feed keeps the running total.
        if (this.inExtendedBaseFeed)
        {
            this.AddToFeed(GameParams.baseFeed);
        }
        if (this.inPositiveBaseFeed)
        {
            this.AddToFeed(GameParams.baseFeed);
        }
        if (this.inNegativeBaseFeed)
        {
            // With a feed suppressor this drain is 0.33 × 5 = 1.65 instead of 5; the drone and
            // recon drains below shrink in the same way, from 1.1 to 0.11 and from 2.2 to 0.44.
            this.SubtractFromFeed(controller.tankModules.feedSuppressor ? 0.33f * 5f : 1f * 5f);
        }
        if (this.inExtendedDroneFeed)
        {
            this.AddToFeed(GameParams.droneFeed);
        }
        if (this.inPositiveDroneFeed)
        {
            this.AddToFeed(GameParams.droneFeed);
        }
        if (this.inNegativeDroneFeed)
        {
            this.SubtractFromFeed(controller.tankModules.feedSuppressor ? 0.1f * 1.1f : 0.1f * 11f);
        }
        if (this.inExtendedConFeed)
        {
            this.AddToFeed(GameParams.reconFeed);
        }
        if (this.inPositiveConFeed)
        {
            this.AddToFeed(GameParams.reconFeed);
        }
        if (this.inNegativeConFeed)
        {
            this.SubtractFromFeed(controller.tankModules.feedSuppressor ? 0.2f * 2.2f : 0.2f * 11f);
        }

        // Phantom pays neither the cloak drain nor the radar drain.
        bool isPhantom = controller.tankSelector.currentTankId == (int)TankSelector.Tanks.Phantom;

        if (controller.tankModules.cloakEnabled && !isPhantom)
        {
            currentBattery -= 4.167f * Time.deltaTime;
        }
        
        if (ProxTargetsUI.Singleton.radarActive && !isPhantom)
        {
            currentBattery -= 0.1042f * Time.deltaTime;
        }

        // Feed is a per-second rate; in FixedUpdate Time.deltaTime is the fixed step, so a feed of
        // 5 at a 0.02 s step adds 0.1.
        currentBattery += currentFeed * Time.deltaTime;

        // Being in recon and having a recon colour id above 5 each add 20 per second, and the two
        // stack to 40.
        bool inRecon = controller.inRecon;
        if (inRecon)
        {
            currentBattery += Time.deltaTime * 10f * 2f;
        }

        if (controller.onReconColorId > 5)
        {
            currentBattery += Time.deltaTime * 10f * 2f;
        }

        currentBattery = Mathf.Clamp(currentBattery, 0f, maxBatteryCapacity);

        // A charge below 1 drops to zero only when nothing is refilling it: not in recon, no
        // positive feed, no lancer recharge and no shield-to-battery charging.
        if (currentBattery < 1f && !inRecon && currentFeed <= 0f && !controller.playerWeapons.lancerRecharging && !controller.playerHealth.shieldsChargingBattery)
        {
            currentBattery = 0;
        }

        inExtendedDroneFeed = false;
        inExtendedConFeed = false;
        inExtendedBaseFeed = false;
        inPositiveBaseFeed = false;
        inPositiveConFeed = false;
        inPositiveDroneFeed = false;
        inNegativeBaseFeed = false;
        inNegativeConFeed = false;
        inNegativeDroneFeed = false;
    }

    public void AddToFeed(float feed)
    {
        currentFeed += feed;
    }

    public void SubtractFromFeed(float feed)
    {
        currentFeed -= feed;
    }

    /// <summary>
    /// Capacity is batteryPacks × batteryCapacity, doubled by capacityDoubler, so 3 packs of 100
    /// give 300, or 600 with the doubler. Spawning fills the battery; otherwise the charge is kept
    /// and only trimmed down to the new capacity.
    /// </summary>
    public void Init(bool spawning)
    {
        float batteryMod = controller.tankModules.batteryPacks * controller.tankProps.batteryCapacity;

        if (controller.tankModules.capacityDoubler)
        {
            batteryMod *= 2f;
        }

        if (spawning)
        {
            currentBattery = batteryMod;
            maxBatteryCapacity = batteryMod;
        }
        else
        {
            maxBatteryCapacity = batteryMod;
            currentBattery = Mathf.Min(currentBattery, maxBatteryCapacity);
        }
    }
}
