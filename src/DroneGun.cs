/*
 * Runs one base drone that feeds nearby players, shoots enemy players, flies to points and recon
 * stations, and falls and returns after destruction. A manager calls ManagedFixedUpdate, which
 * first sets the local player's feed flags from a precomputed distance. Then, when no flight,
 * capture or respawn is running and both timers have passed, it picks a target and spawns a shot
 * from the weapon pool. MoveTo, Capture and Respawn each run a coroutine, and isMoving,
 * isCapturing and isRespawning record which ones are active. The weapon stays off while any of
 * those flags is set. Collisions with layer 13 objects are sent to the server as drone health
 * updates.
 */
using Riptide;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DroneGun : MonoBehaviour
{
    [Header("Drone Info")]
    public int colorId;
    public int droneId;
    public int arenaLocalDroneId;
    public bool isMoving;
    public Vector3 spawnLocation;
    /// <summary>
    /// Goal of the current flight, set by IMoveTo and reset to spawnLocation on disable.
    /// </summary>
    public Vector3 movingTo;

    [Header("Weapon & Health Info")]    
    public float gunSpeed;    
    public bool isRespawning;

    [Header("Explosion Refs")]
    public GameObject drone;
    public GameObject flaming, exploding;

    private Controller _playerController;
    private ushort _location;
    /// <summary>
    /// Owner id given to this drone's shots: 50000 plus the base colour, so colour 3 gives 50003.
    /// </summary>
    private ushort _npcId;
    /// <summary>
    /// Earliest time the next shot may be fired, pushed forward by m_shotRate after each shot.
    /// </summary>
    private float m_shootRateTimeStamp;
    private float m_shotRate;
    private float m_checkRateDelta;
    /// <summary>
    /// Earliest time of the next target search, pushed 0.5 s ahead when a search finds nobody.
    /// </summary>
    private float m_checkRateTimeStamp;

    [Header("Capture Info")]
    [SerializeField] private Transform reconStationsParent;
    [SerializeField] private bool isCapturing;    
    public bool finishedCapturing;
    /// <summary>
    /// Child index of the station under capture, or -1 for none; OnDisable, Capture and IRespawn
    /// use it to clear that station's isBeingCaptured flag.
    /// </summary>
    private int currentCaptureReconId;
    private IEnumerator captureCoroutine, movingCoroutine, respawnCoroutine;

    private Vector3 shotOffset;

    public ParticleSystem captureBeam;
    public ParticleSystem captureLine;
    public Light captureLight;
    
    private float droneGunRadiusSqr;
    private float droneFeedRadiusSqr;
    private float _droneGunRayCastDistance;


    private BoxCollider _collider;
    private LayerMask _detectLayers; 

    /// <summary>
    /// Reapplies per-activation state. It finds the stations parent as child 4 of the
    /// great-grandparent and tints the capture beam, line and light with the base colour. It keeps
    /// the collider off while a respawn is still running.
    /// </summary>
    void OnEnable()
    {
        // locally store reference        
        reconStationsParent = transform.parent.parent.parent.GetChild(4);
        // Start has not run yet on the first activation, so the colour is read here too.
        colorId = GetComponentInParent<BaseFeedController>().baseColor;
        _collider = GetComponent<BoxCollider>();
        _collider.enabled = !isRespawning;

        var mainBeam = captureBeam.main;
        mainBeam.startColor = ColorConversion.getRGBTeleColor(colorId);
        var mainLine = captureLine.main;
        mainLine.startColor = ColorConversion.getRGBTeleColor(colorId);
        captureLight.color = ColorConversion.getRGBTeleColor(colorId);
    }
    private void OnDisable()
    {
        // Disabling puts the drone back at its spawn point and makes that the flight goal as well.
        transform.position = spawnLocation;
        movingTo = spawnLocation;
        // The disable stops a flight or capture in progress: both are over, and the station is
        // no longer being captured.
        isMoving = false;
        if (isCapturing)
        {
            // Child 3 holds the capture effects that ICapture switches on.
            transform.GetChild(3).gameObject.SetActive(false);
            if (currentCaptureReconId > -1)
                reconStationsParent.GetChild(currentCaptureReconId).GetComponent<BaseConController>().isBeingCaptured = false;
            currentCaptureReconId = -1;
            isCapturing = false;
        }
    }

    /// <summary>
    /// The weapon fires only when the drone is settled: not flying, not capturing and not
    /// respawning.
    /// </summary>
    private bool _WeaponEnabled()
    {
        return !isMoving && !isRespawning && !isCapturing;
    }

    // Start is called before the first frame update
    void Start()
    {
        _detectLayers = 268453185;
        colorId = GetComponentInParent<BaseFeedController>().baseColor;
        m_shotRate = GameParams.droneShotRate;
        _playerController = NetworkManager.Singleton.playerController;
        _location = _playerController.config.info.location;
        _npcId = (ushort)(50000 + colorId);

        // Same location value as _location, read again as an int to index the arena data.
        int location = NetworkManager.Singleton.playerController.config.info.location;
        int numDronesPerBase = ArenaPool.Singleton.arenaData[location].numDronesPerBase;
        // Sibling index minus one, so the drone at sibling index 1 gets droneId 0.
        droneId = transform.GetSiblingIndex() - 1;
        // Arena-wide id. With 4 drones per base, colour 2 and droneId 2 give 4 * 1 + 2 = 6, since
        // colours start at 1. The id is sent in 6 bits when the drone is hit.
        arenaLocalDroneId = numDronesPerBase * (colorId - 1) + droneId;

        currentCaptureReconId = -1;
        // Squared so the per-player range test in CheckForDroneShots needs no square root.
        droneGunRadiusSqr = GameParams.droneGunRadius * GameParams.droneGunRadius;

        _droneGunRayCastDistance = 21;
        
    }

    public void SetSpawnLocation(Vector3 spawnPos)
    {
        spawnLocation = spawnPos;
    }
    /// <summary>
    /// Feed flags are set on every call, even when the weapon is off. The target search runs only
    /// after both the miss delay and the shot-rate timestamp have passed.
    /// </summary>
    public void ManagedFixedUpdate()
    {
        // Drone should run these via manager controller
        CheckLocalBatteryFeed();
        if (_WeaponEnabled() && Time.time > m_checkRateTimeStamp && Time.time > m_shootRateTimeStamp)
        {
            CheckForDroneShots();
        }        
    }
    /// <summary>
    /// Only raises the local player's feed flags and never clears them; it is skipped entirely
    /// while respawning.
    /// </summary>
    private void CheckLocalBatteryFeed()
    {
        if (!isRespawning)
        {
            // Check for Feed Distance
            float dSqr = Distances.Singleton.drone[colorId][droneId].distanceSqr3d;
            if (dSqr < GameParams.droneFeedRadiusExtended)
            {
                // Only maintain boolean state (don't re-write)
                bool isPlayerColor  = colorId == _playerController.config.color.colorId;
                // With the feed doubler, the player's own base feeds out to the extended radius
                // and sets both the extended and the positive flag. Otherwise a drone feeds only
                // inside the normal radius: positively for the own colour and negatively for
                // others.
                if (_playerController.tankModules.feedDoubler && isPlayerColor)
                {
                    // own base qualifies for extended +feed
                    _playerController.playerPower.inExtendedDroneFeed = true;
                    _playerController.playerPower.inPositiveDroneFeed = true;
                }
                else
                {
                    if (dSqr < GameParams.droneFeedRadius)
                    {
                        if (isPlayerColor)
                            _playerController.playerPower.inPositiveDroneFeed = true;
                        else
                        {
                            _playerController.playerPower.inNegativeDroneFeed = true;
                        }
                    }
                }

            }
        }
    }

    /// <summary>
    /// Picks the nearest player of another colour in this location who is inside the gun radius and
    /// whose ray from the drone first meets layer 6, 8 or 14. It then fires one shot toward that
    /// player.
    /// </summary>
    private void CheckForDroneShots()
    {
        // Get Player in Arena
        // Player dSqr to player < gunSpeed * gunSpeed, then
        // Raycast to see if hit (early exit for closest player) - gunSpeed * time (5)

        Vector3 towards = new Vector3(1000, 1000, 1000);
        // Starting cap on squared distance; a player only replaces the current choice when
        // strictly closer than the best so far.
        float closestDistSqr = 1000f;
        int clientId = -1;

        foreach (PlayerManager player in NetworkManager.Singleton.playerPool.PlayersInLocationId(_location))
        {
            if (colorId != player.color.colorId)
            {
                Vector3 delta = player.tankObject.transform.position - transform.position;
                float dSqr = delta.sqrMagnitude;
                if (dSqr < droneGunRadiusSqr && dSqr < closestDistSqr)
                {           
                    RaycastHit rayHit;
                    // The ray points at the player but stops at 21 units and only sees the layers
                    // in _detectLayers. If its first hit is on another layer, that player is
                    // passed over.
                    if (Physics.Raycast(transform.position, delta, out rayHit, _droneGunRayCastDistance, _detectLayers))
                    {
                        switch (rayHit.transform.gameObject.layer)
                        {
                            // Neutral Mine, Player Mine, Player, Bot 
                            case 6:
                            case 8:
                            case 14:
                                towards = delta;
                                closestDistSqr = dSqr;
                                clientId = player.info.clientId;
                                break;
                            default:
                                break;
                        }
                        
                    }
                }
            }          
        }
        // clientId stays -1 when no candidate passed, which selects the slower retry path below.
        if (clientId >= 0)
        {
            // Fire closest to player instance delta direction
            WeaponPool.Singleton.SpawnWeapon(
                0,
                transform.position,
                Quaternion.identity,
                towards.normalized,
                _npcId,
                false,
                true);
            // After a shot the next one waits m_shotRate seconds; after a miss the search itself
            // waits 0.5 s.
            m_shootRateTimeStamp = Time.time + m_shotRate;
        } else
        {
            m_checkRateTimeStamp = Time.time + 0.50f;
        }
    }

    /// <summary>
    /// Only drones with colour 1 to 4 report hits. The field widths limit the values sent: drone id
    /// 0-63 in 6 bits, damage 0-127 in 7 bits and weapon id 0-31 in 5 bits.
    /// </summary>
    void OnCollisionEnter(Collision col)
    {
        if (colorId > 0 && colorId < 5)
        {
            if (col.gameObject.layer == 13)
            {
                ShotBehavior shotBehavior = col.gameObject.transform.GetComponent<ShotBehavior>();
                // Sent unreliably, so a lost message means that hit is never reported.
                Riptide.Message msg = Riptide.Message.Create(MessageSendMode.Unreliable, ClientToServerId.DroneHealthUpdate);
                msg.AddBits((ushort)arenaLocalDroneId, 6);
                msg.AddBits((ushort)shotBehavior.damage,7);
                msg.AddBits(shotBehavior.m_weaponId, 5);
                NetworkManager.Singleton.client.Send(msg);
            }

        }
    }
    /// <summary>
    /// Starts flying to the station with the given child index and capturing it; a capture already
    /// running is cut off first.
    /// </summary>
    public void Capture(int reconId, bool skipToCapture)
    {
        // we only allow one coroutine to run at a time
        if (isCapturing)
        {
            // Stopping the running capture skips its cleanup, so the beam child and the old
            // station's isBeingCaptured flag are cleared here.
            StopCoroutine(captureCoroutine);
            transform.GetChild(3).gameObject.SetActive(false);
            if (currentCaptureReconId > -1)
                reconStationsParent.GetChild(currentCaptureReconId).GetComponent<BaseConController>().isBeingCaptured = false;
            isCapturing = false;
        }

        // The enumerator is kept so that a later Capture or Respawn can stop it.
        captureCoroutine = ICapture(reconId, skipToCapture);
        StartCoroutine(captureCoroutine);
    }

    /// <summary>
    /// Vector2 x and y map to world x and z. A downward ray from height 60 finds the ground or
    /// station top. The animated path ends 3 units above ground + 0.5, and the skip path puts the
    /// drone straight at ground + 3.5, so both finish at the same height.
    /// </summary>
    public void MoveTo(Vector2 newPosition, bool skipAnimation = false)
    {
        // one coroutine should run at once
        if (isMoving)
        {
            StopCoroutine(movingCoroutine);
            isMoving = false;
        }

        // get grounded height of stations        
        RaycastHit hit;
        LayerMask mask = LayerMask.GetMask("Default") | LayerMask.GetMask("Recon");
        if (Physics.Raycast(new Vector3(newPosition.x, 60f, newPosition.y), -Vector3.up, out hit, 100f, mask))
        {
            // construct 3d position
            Vector3 newVec3Position = hit.point + new Vector3(0, 0.5f, 0);

            // do the movement coroutine            
            if (!skipAnimation)
            {
                movingCoroutine = IMoveTo(newVec3Position);
                StartCoroutine(movingCoroutine);
            }
            else
            {
                transform.position = hit.point + new Vector3(0, 3.5f, 0);

            }

        }
        else
        {
            // On a miss the drone stays where it is; any flight in progress has already been
            // stopped above.
            Debug.LogError("Error moving drone with raycast");
        }
    }

    /// <summary>
    /// Three timed Lerp phases: rise for 4 s to 8 units above the higher of start and goal, cross
    /// horizontally at 20 units per second, then descend for 4 s to 3 units above the goal. A
    /// 100-unit hop takes 4 + 5 + 4 = 13 s.
    /// </summary>
    private IEnumerator IMoveTo(Vector3 newPosition)
    {
        isMoving = true;
        movingTo = newPosition;

        Vector3 delta = newPosition - transform.position;
        float dist = Mathf.Sqrt(delta.x * delta.x + delta.z * delta.z);

        // move it to 8 above
        float maxY = Mathf.Max(transform.position.y, newPosition.y);
        Vector3 priorVec3 = new Vector3(transform.position.x, maxY, transform.position.z) + new Vector3(0, 8f, 0);
        float priorTimer = 4f;

        // then move it above new position
        Vector3 aboveVec3 = new Vector3(newPosition.x, priorVec3.y, newPosition.z);
        // With zero horizontal distance this is 0 and the crossing loop is skipped.
        float aboveTimer = dist / 20;

        // then move it to new position
        Vector3 newVec3 = newPosition + new Vector3(0, 3f, 0);
        float newTimer = 4f;

        float counter = 0f;

        Vector3 originalPos = transform.position;

        // rise up
        while (counter < priorTimer)
        {
            counter += Time.deltaTime;
            // Lerp clamps t to 1, so the frame that overshoots the timer lands exactly on the end
            // of the phase.
            transform.position = Vector3.Lerp(originalPos, priorVec3, counter / priorTimer);

            yield return null;
        }

        // move in the horizontal
        counter = 0f;
        while (counter < aboveTimer)
        {
            counter += Time.deltaTime;
            transform.position = Vector3.Lerp(priorVec3, aboveVec3, counter / aboveTimer);

            yield return null;
        }

        // move down
        counter = 0f;
        while (counter < newTimer)
        {
            counter += Time.deltaTime;
            transform.position = Vector3.Lerp(aboveVec3, newVec3, counter / newTimer);
            yield return null;

        }

        // Cleared here only when the descent finishes; MoveTo and Respawn clear it themselves when
        // they stop the flight early.
        isMoving = false;
    }

    /// <summary>
    /// Flies the same three-phase path as IMoveTo, but toward the station. It then holds position
    /// with child 3 on until finishedCapturing is set from outside or 50 s pass, and flies the path
    /// in reverse back to its starting point. isCapturing stays true throughout, so the weapon is
    /// also off during the return.
    /// </summary>
    private IEnumerator ICapture(int reconId, bool skipToCapture)
    {
        isCapturing = true;
        finishedCapturing = false;

        Transform reconTransform = reconStationsParent.GetChild(reconId);
        BaseConController reconController = reconTransform.GetComponent<BaseConController>();
        // The station flag is cleared after the capture, in IRespawn, or in Capture when it restarts
        // this coroutine.
        reconController.isBeingCaptured = true;

        currentCaptureReconId = reconId;

        // Uses the drone's own height, so only horizontal distance feeds the crossing time.
        Vector3 delta = new Vector3((reconTransform.position).x, transform.position.y, reconTransform.position.z) - transform.position;
        float dist = Mathf.Sqrt(delta.x * delta.x + delta.z * delta.z);


        // move it to 8 above
        float maxY = Mathf.Max(transform.position.y, reconTransform.position.y);
        Vector3 priorVec3 = new Vector3(transform.position.x, maxY, transform.position.z) + new Vector3(0, 8f, 0);
        float priorTimer = 4f;

        // then move it above new position
        Vector3 aboveVec3 = new Vector3(reconTransform.position.x + 0f, priorVec3.y, reconTransform.position.z + 0f);
        float aboveTimer = dist / 20;

        // then move it to new position
        Vector3 newVec3 = reconTransform.position + new Vector3(0, 3f, 0);
        float newTimer = 4f;

        float counter = 0f;

        Vector3 originalPos = transform.position;

        if (!skipToCapture)
        {
            // rise up
            while (counter < priorTimer)
            {
                counter += Time.deltaTime;
                transform.position = Vector3.Lerp(originalPos, priorVec3, counter / priorTimer);

                yield return null;
            }
        }

        if (!skipToCapture)
        {
            // move in the horizontal
            counter = 0f;
            while (counter < aboveTimer)
            {
                counter += Time.deltaTime;

                transform.position = Vector3.Lerp(priorVec3, aboveVec3, counter / aboveTimer);

                yield return null;
            }
        }

        if (!skipToCapture)
        {
            // move down
            counter = 0f;
            while (counter < newTimer)
            {
                counter += Time.deltaTime;

                transform.position = Vector3.Lerp(aboveVec3, newVec3, counter / newTimer);
                yield return null;
            }
        }
        
        else
        {
            // skipToCapture places the drone at the capture point at once; the return flight
            // afterwards still runs in full.
            transform.position = newVec3;
        }

        counter = 0f;

        // turn on particle       
        transform.GetChild(3).gameObject.SetActive(true);
        // Upper bound on the wait: the capture ends after 50 s even if finishedCapturing is never
        // set.
        float maxStepTime = 50f;


        // check capture progress
        while (!finishedCapturing)
        {
            counter += Time.deltaTime;
            if (counter > maxStepTime)
            {
                break;
            }

            yield return null;
        }

        // The station and currentCaptureReconId are released before the return flight, so a
        // Respawn during the return finds no station to clear.
        transform.GetChild(3).gameObject.SetActive(false);
        reconController.isBeingCaptured = false;
        currentCaptureReconId = -1;
        counter = 0f;

        // rise up
        while (counter < newTimer)
        {
            counter += Time.deltaTime;

            transform.position = Vector3.Lerp(newVec3, aboveVec3, counter / newTimer);
            yield return null;
        }

        counter = 0f;

        // move in the horizontal
        while (counter < aboveTimer)
        {
            counter += Time.deltaTime;

            transform.position = Vector3.Lerp(aboveVec3, priorVec3, counter / aboveTimer);

            yield return null;
        }


        // move down
        counter = 0f;
        while (counter < priorTimer)
        {
            counter += Time.deltaTime;
            transform.position = Vector3.Lerp(priorVec3, originalPos, counter / priorTimer);

            yield return null;
        }

        isCapturing = false;
    }

    public void Respawn()
    {
        // A stopped capture is over: the weapon comes back with the drone.
        if (captureCoroutine != null)
        {
            transform.GetChild(3).gameObject.SetActive(false);
            StopCoroutine(captureCoroutine);
            isCapturing = false;
        }
        // A flight in progress would keep moving the falling wreck.
        if (isMoving)
        {
            StopCoroutine(movingCoroutine);
            isMoving = false;
        }
        // The stops above skip ICapture's own cleanup, so IRespawn clears the station flag if a
        // capture still held one.
        StartCoroutine(IRespawn());
    }

    /// <summary>
    /// Ends a respawn: puts the drone back at spawn, shows it and re-enables its collider, and
    /// clearing isRespawning resumes the weapon and feed checks.
    /// </summary>
    public void Spawn()
    {
        transform.position = spawnLocation;
        drone.SetActive(true);
        isRespawning = false;
        _collider.enabled = true;

    }

    /// <summary>
    /// The whole sequence lasts 2 + 1 + 117 = 120 s: the drone burns and sinks, explodes, then
    /// stays hidden. isRespawning is set at once, which turns off the weapon and the feed checks,
    /// and the collider is turned off too.
    /// </summary>
    private IEnumerator IRespawn()
    {
        isRespawning = true;
        _collider.enabled = false;

        if (currentCaptureReconId > -1)
        {
            Transform reconTransform = reconStationsParent.GetChild(currentCaptureReconId);
            BaseConController reconController = reconTransform.GetComponent<BaseConController>();
            reconController.isBeingCaptured = false;
            currentCaptureReconId = -1;
        }


        // on before 2 sec
        flaming.SetActive(true);

        // drop it 2
        float counter = 0f;
        Vector3 originalPosition = transform.localPosition;
        while (counter < 2f)
        {
            counter += Time.deltaTime;
            // Sinks one unit per second in local space, two units in all.
            transform.localPosition = originalPosition - new Vector3(0f, counter, 0f);

            yield return null;
        }

        // off after 2 sec
        flaming.SetActive(false);

        // on for 1 sec
        exploding.SetActive(true);
        counter = 0f;
        while (counter < 1f)
        {
            counter += Time.deltaTime;
            yield return null;
        }

        // off after 1 sec before despawn
        exploding.SetActive(false);

        // off before 117 sec
        drone.SetActive(false);

        // wait 117 seconds
        counter = 0f;
        float remainingTimer = 117f; // 2 min - 3 sec
        while (counter < remainingTimer)
        {
            counter += Time.deltaTime;
            yield return null;
        }

        Spawn();
    }
}
