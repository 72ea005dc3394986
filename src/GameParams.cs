public static class GameParams
{
    /* SHARED */
    public const string _VERSION = "u0.5.9";                                                //game version number
    public const int _CONNECTION_MAX_DPACKETS = 8;                                          //the max number of data packets stored in the buffer
    public const int _CONNECTION_MAX_IDLE_PACKETS = 4;                                      //if the buffer extends more than this number, the data that doesn't have server tick or server tick turn will get cleared
    public const int _CONNECTION_MAX_PACKET_DISCARDS = 4;                                   //if a client has local ticks surpassing this number after the most recent packages received, it gets disconnected. (server will drop the client after the ticksSinceLastReceive threshold is passed)
    public const int _CONNECTION_SERVER_TICK_DELAY_THRESHOLD = 30;                          //if a client is this much ticks behind server, the server will handle the packet anyway
    public const float _RATE_LIMITER_CONNECT = 0.2f;                                        //applies rate limiter when connecting to the server
    /// <summary>
    /// Missile scores are floats, while the kill and capture scores further down are uint.
    /// </summary>
    public const float _BASE_SCORE_BATTERY_MISSILE = 75;                                    //base score of the battery missile
    public const float _BASE_SCORE_DEACT_MISSILE = 75;                                      //base score of the deactivator missile
    public const float _BASE_SCORE_FLASH_MISSILE = 37.5f;                                   //base score of the flash missile
    public const float dopplerThresholdVelocity = 1.25f;
    public const uint eventMissileTimer = 7200;

    /* SHARED PARAMS */
    public const float baseFeedRadius = 676f;                                               //27^2, * colorSquare
    public const float baseFeedRadiusExtended = 1352f;                                      //54^2, * colorSquare
    public const float baseFeed = 5;                                                        //points per seconds while nearby esper base
    public const float droneFeedNegative = 1.1f;                                            //a damage points per seconds ^^
    public const float droneFeed = 3.3f;                                                    //points per seconds while nearby scannig drone
    public const float droneFeedRadius = 196f;                                              //14^2, * colorSquare
    public const float droneFeedRadiusExtended = 391.8f;                                    //19.8^2, * colorSquare
    public const float droneGunRadius = 20f;                                                //its 20 meters
    public const float droneRespawnTimer = 120;                                             //drone is gone for 120 seconds
    public const float droneShotRate = 2.25f;                                               //2.25 seconds shot interval
    public const float airBoostFuelUse = 0.5f;                                              //bonus that fills up the use of fuel technology
    public const float airBoostCoolDownTimer = 3;                                           //cooldown duration of air boost ability
    public const float botRespawnTimer = 30;                                                //like 30 seconds
    public const uint botUpdateInterval = 480;                                              //so, theres like 120 packets per second, thus this is like 4 packets per second
    /// <summary>
    /// Also a squared distance despite its name: 729 is 27 squared.
    /// </summary>
    public const float enemyNPCEngageDistance = 729f;                                       //27 meters, no need for debug.draw :^), if the enemy tank is near this value with bot then the tank will engage the enemy
    public const int numBotsPerArena = 16;                                                  //for each bot type

    public const uint fallingDamageArialImmunityTimer = 40;                                 //2 seconds until the freefalling is punishable
    public const float fallingDamageXZModifier = 0.5f;                                      //its like a magic modifier to determine the damage

    public const float fallingDamageSurfaceAngleThreshold = 60;                             //there should be more than 60 angle to the ground
    public const float fallingDamageVelocityThreshold = 4.2f;                               //if the fall velocity reaches higher than 4.2 while this, you get the damage


    public const float forceModifierTimer = 2;
    public const float flippingThrustersTimer = 3;
    public const float impulseWeightModifierTimer = 1;


    public const float baseFeedSuppressorValue = 0.33f;
    public const float conFeedSuppresorValue = 0.2f;
    public const float droneFeedSuppressorValue = 0.1f;
    /// <summary>
    /// The local cap is set separately from the shared one and is higher.
    /// </summary>
    public const float maxTankForceCollision = 1000;
    public const float maxTankForceCollisionLocal = 3600;
    public const float tankRepulsiveForce = 250;
    /// <summary>
    /// 6 colors of 20 players gives 120 slots, more than maxPlayersInArena, so the arena cap is the
    /// tighter limit.
    /// </summary>
    public const int maxNumColors = 6;
    public const int maxPlayersPerColor = 20;
    public const int maxPlayersInArena = 80;
    public const int maxReconsInArena = 96;
    /// <summary>
    /// Squared radii: 16 gives a radius of 4 and 1600 a radius of 40.
    /// </summary>
    public const float detnoMineRadiusSqr = 16;
    public const float mineSweeperRadiusSqr = 1600;
    public const int mineSweeperMaxMines = 25;
    /// <summary>
    /// The mine caps below are independent constants, so raising one does not raise the others.
    /// </summary>
    public const int numMineTypes = 4;
    public const int maxMineTypePerClient = 30;
    public const int maxMineTypePerColor = 300;
    public const int maxMineTypePerArena = 1200;
    public const int mineTriggerListCapacity = 7;
    public const int numTanks = 4;

    public const float reconCaptureTimer = 30;                                              //take 30 seconds to capture the reconGun
    public const float reconCaptureTimerCoolDown = 30;
    public const float reconFeed = 4.4f;                                                    //reconGun owners garner 4.4 points for each second while other than 0-lvl team members would lose 2.2 for each
    public const float reconFeedNegative = 2.2f;                                            //a damage points per seconds ^^
    /// <summary>
    /// Squared like the feed radii above: 576 is 24 squared and 1156 is 34 squared.
    /// </summary>
    public const float reconFeedRadius = 576f;                                              //24^2, * colorSquare
    public const float reconFeedRadiusWithDoubler = 1156f;                                  //34^2, * colorSquare
    public const float reconMaxEnterVelocity = 3f;                                          //limit the velocity to enter to 3 (or maybe 2.5f and whatnot)

    public const float rrEntryTimer = 1;                                                    //the new velocity sustainment for new enter (like 1 second)
    public const float rrImpulseMaxTimer = 10;                                              //the impulse wont be sustained more than 10 seconds
    public const float inReconFeedRate = 20;                                                //...this will turn into the neg feed when outside the recon or the new scoreboard thing ^^
    public const float respawnTimer = 5;                                                    //respawn with immunity for 5 seconds
    public const int maxClientsOnline = 4095;                                                      //max online player count for one server at a time

    public const uint scoreAirShot = 2000;
    public const uint scoreDroneKill = 50;
    public const uint scoreReconGunKill = 250;
    public const uint scoreGunReplace = 500;
    public const uint scoreReconCapture = 500;
    public const uint scoreReconCaptureTeam = 125;
    /// <summary>
    /// Shell counts are granted per module, so the totals scale with the number of modules.
    /// </summary>
    public const int SHELLS_AP_PER_MODULE = 3;
    public const int SHELLS_HEAT_PER_MODULE = 12;
    public const float shieldsCoolDownTimer = 0.5f;
    public const float shieldsZeroCoolDownTimer = 2;
    public const float shieldsPowerDrainRate = 0.0006125f;
    public const float shieldsRechargeRate = 0.0625f;
    public const float shieldsShiftDelay = 0.2f;
    public const int stationRecaptureTimerSecs = 120;
    /// <summary>
    /// The tick values are written out, not derived from the Secs constants; at 120 ticks per
    /// second, 120 s is 14400 ticks and 300 s is 36000, so change each pair together.
    /// </summary>
    public const uint stationRecaptureTimerTicks = 120 * 120;
    public const int stationGunReplacementTimerSecs = 300;
    public const uint stationGunReplacementTimerTicks = 300 * 120;
    public const float switchWeaponCooldownTimer = 1;
    public const int startingBounty = 1200;
    /// <summary>
    /// Counted at the 120 ticks per second the station timer pairs use, so 18 ticks is 0.15
    /// seconds.
    /// </summary>
    public const int tankCollisiondTicks = 18;
}
