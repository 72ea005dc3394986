/*
 * Turns a tank's turret camera from player aiming. Unless the tank is in recon or deactTimer is
 * positive, each Update reads joystick or key input and adds input × sensitivity × deltaTime to
 * swivelX (yaw) and swivelY (pitch) within the tank's limits. It then sets the camera's world
 * rotation to the tank body's rotation combined with those angles. The recenter key starts
 * centerTransform, a coroutine that eases the camera and the swivel angles back toward center. It
 * stops early when an aim key is pressed for an axis it is centering. Every swivelX change is also
 * sent to TankIconUI.
 */
using System.Collections;
using Riptide;
using UnityEngine;

public class TurretController : MonoBehaviour
{
    public Controller controller;
    public float swivelPrecisionMod = 1.0f;
    private float _swivelX = 0f;
    public float swivelY = 0f;

    public Transform cameraTransform;
    public Transform cameraTransformVertical;

    [SerializeField] private bool isCentering = false;
    private bool rotationStopped = false;
    [SerializeField] private bool isAimingHoriz = false;
    [SerializeField] private bool isAimingVert = false;

    private IEnumerator centerRoutine;

    public float swivelX
    {
        get => _swivelX;
        set
        {
            _swivelX = value;

            if (TankIconUI.Singleton != null)
            {
                TankIconUI.Singleton.SetTurretAngle(value);
            }
        }
    }

    private void Awake()
    {
        _SetCamera();
    }

    public void Init()
    {
        _SetCamera();
        this.Reset();
    }

    public void Reset()
    {
        this.swivelX = 0f;
        this.swivelY = 0f;
    }

    /// <summary>
    /// Takes the first Transform named CameraHolder among this object and its descendants, and uses
    /// its first child as the vertical camera transform. When nothing matches, cameraTransform
    /// keeps its previous value.
    /// </summary>
    private void _SetCamera()
    {
        Transform[] componentsInChildren = this.transform.GetComponentsInChildren<Transform>();
        
        foreach (Transform component in componentsInChildren)
        {
            if (component.name == "CameraHolder")
            {
                this.cameraTransform = component;
                break;
            }
        }

        cameraTransformVertical = cameraTransform.GetChild(0);
    }

    /// <summary>
    /// Stops the centering coroutine only when one is marked as running, so that manual aim input
    /// takes over from recentering.
    /// </summary>
    private void _StopCentering()
    {
        if (this.isCentering)
        {
            StopCoroutine(this.centerRoutine);
            this.isCentering = false;
        }
    }

    /// <summary>
    /// Yaw wraps past ±180, so 190 becomes -170, and is then clamped to ±swivel. For Lite, yaw is
    /// held to ±15 while pitch is beyond swivelDown. Together with _SetSwivelY, this lets Lite
    /// pitch on to 60 only when it is aiming near the front.
    /// </summary>
    private void _SetSwivelX(float aimingMagnHoriz, float swivelXActiveSens)
    {
        swivelX += aimingMagnHoriz * Time.deltaTime * swivelXActiveSens;

        if (swivelX > 180) swivelX = -180 + (swivelX - 180);
        if (swivelX < -180) swivelX = 180 + (swivelX + 180);

        if (controller.tankSelector.currentTankId == (int)TankSelector.Tanks.Lite && swivelY > controller.tankProps.swivelDown)
        {
            swivelX = Mathf.Clamp(swivelX, -15f, 15f);
        }
        else
        {
            swivelX = Mathf.Clamp(swivelX, -controller.tankProps.swivel, controller.tankProps.swivel);
        }
    }

    /// <summary>
    /// Pitch stays between -swivelUp and swivelDown, except for Lite with yaw within ±15, where the
    /// upper bound becomes 60.
    /// </summary>
    private void _SetSwivelY(float aimingMagnVert, float swivelYActiveSens)
    {
        swivelY += aimingMagnVert * Time.deltaTime * swivelYActiveSens;

        if (controller.tankSelector.currentTankId == (int)TankSelector.Tanks.Lite && Mathf.Abs(swivelX) <= 15f)
        {
            swivelY = Mathf.Clamp(swivelY, -controller.tankProps.swivelUp, 60f);
        }
        else
        {
            swivelY = Mathf.Clamp(swivelY, -controller.tankProps.swivelUp, controller.tankProps.swivelDown);
        }
    }

    private void Update()
    {
        if (this.controller.inRecon || this.controller.deactTimer > 0f)
        {
            return;
        }


        int currentTankId = NetworkManager.Singleton.playerController.tankSelector.currentTankId;
        float swivelXSens = controller.tankProps.swivelXSens; // These are the Default TankXSens and Default TankYSens
        float swivelYSens = controller.tankProps.swivelYSens;

        // Normal sensitivity is the tank's base value × MaxAimSensLite for Lite, or × 1 for any
        // other tank.
        float aimingSensMod = 1;
        if (currentTankId == (int)TankSelector.Tanks.Lite)
        {
            aimingSensMod = UserPrefs.Singleton.userOptions.MaxAimSensLite;
        }

        float swivelXActiveSens = swivelXSens * aimingSensMod;
        float swivelYActiveSens = swivelYSens * aimingSensMod;

        // Precision replaces the normal multiplier rather than stacking on it: it uses the
        // per-tank setting for Jackal, Lite, Phantom and Mammoth, and 0.1 otherwise, so a base of
        // 90 becomes 9 degrees per second.
        if (CustomInputManager.Singleton.GetKey(KeybindingActions.Precision) || UserPrefs.Singleton.userOptions.PrecAimAlwaysOn)
        {
            float precAimSensMod = 0.1f;
            if(currentTankId == (int)TankSelector.Tanks.Jackal)
            {
                precAimSensMod = UserPrefs.Singleton.userOptions.PrecAimSensJackal;
            }
            if (currentTankId == (int)TankSelector.Tanks.Lite)
            {
                precAimSensMod = UserPrefs.Singleton.userOptions.PrecAimSensLite;
            }
            if (currentTankId == (int)TankSelector.Tanks.Phantom)
            {
                precAimSensMod = UserPrefs.Singleton.userOptions.PrecAimSensPhantom;
            }
            if (currentTankId == (int)TankSelector.Tanks.Mammoth)
            {
                precAimSensMod = UserPrefs.Singleton.userOptions.PrecAimSensMammoth;
            }

            swivelXActiveSens = swivelXSens * precAimSensMod; //Low sensitivity for precision rotation
            swivelYActiveSens = swivelYSens * precAimSensMod; //Low sensitivity for precision rotation
        }

        float aimInputVert = 0f;
        float aimInputHoriz = 0f;

        if (UserPrefs.Singleton.userOptions.JoystickAiming)
        {
            // JOYSTICK BASED AIMING
            float AimingJSVert = Input.GetAxis("AimingJSVert");
            float AimingJSHoriz = Input.GetAxis("AimingJSHoriz");
            // Each axis ends up multiplied by M^1.5, where M is the squared stick magnitude. So a
            // lone axis at 0.5 gives 0.5 × 0.125 = 0.0625, while full deflection on one axis gives
            // 1.
            float AimingMag = AimingJSVert * AimingJSVert + AimingJSHoriz * AimingJSHoriz;
            float aimingMagNorm = Mathf.Sqrt(AimingMag) / Mathf.Pow(AimingMag, 2);

            bool joystickAimingVert = Mathf.Abs(AimingJSVert) > UserPrefs.Singleton.userOptions.AimingDeadZone;
            bool joystickAimingHoriz = Mathf.Abs(AimingJSHoriz) > UserPrefs.Singleton.userOptions.AimingDeadZone;

            // The diagonal test compares the squared magnitude with the squared dead zone. It can
            // stop centering and fill both inputs even when neither axis alone clears the dead
            // zone, but the swivels below move only on axes that clear it on their own.
            bool isAimingDiagonal = AimingMag > UserPrefs.Singleton.userOptions.AimingDeadZone * UserPrefs.Singleton.userOptions.AimingDeadZone;

            if (joystickAimingVert || isAimingDiagonal || joystickAimingHoriz)
            {
                this._StopCentering();
            }

            if (joystickAimingVert || isAimingDiagonal)
            {
                aimInputVert = AimingJSVert / aimingMagNorm;
            }

            if (joystickAimingHoriz || isAimingDiagonal)
            {
                aimInputHoriz = AimingJSHoriz / aimingMagNorm;
            }

            bool isAiming = false;
            
            if (joystickAimingVert)
            {
                this._SetSwivelY(aimInputVert, swivelYActiveSens);
                isAiming = true;
            }

            if (joystickAimingHoriz)
            {
                this._SetSwivelX(aimInputHoriz, swivelXActiveSens);
                isAiming = true;
            }

            // When the joystick moved the turret, the camera is updated and the frame ends,
            // skipping key aiming and the recenter key.
            if(isAiming)
            {
                cameraTransform.rotation = this.controller.tankProps.rigidBody.rotation * Quaternion.Euler(swivelY, swivelX, 0);
                
                return;
            }
            
        }
        // KEY-BASED AIMING
        bool aimingUp = CustomInputManager.Singleton.GetKey(KeybindingActions.AimUp);
        if (aimingUp)
        {
            this._StopCentering();
            aimInputVert = -1f;
        }
        // If up and down are both held, down is checked last and wins; in the same way, right wins
        // over left.
        bool aimingDown = CustomInputManager.Singleton.GetKey(KeybindingActions.AimDown);
        if (aimingDown)
        {
            this._StopCentering();
            aimInputVert = 1f;
        }
        bool aimingVert = aimingUp || aimingDown;
        if (aimingVert)
        {
            this._SetSwivelY(aimInputVert, swivelYActiveSens);
        }

        bool aimingLeft = CustomInputManager.Singleton.GetKey(KeybindingActions.AimLeft);
        if (aimingLeft)
        {
            this._StopCentering();
            aimInputHoriz = -1f;
        }
        bool aimingRight = CustomInputManager.Singleton.GetKey(KeybindingActions.AimRight);
        if (aimingRight)
        {
            this._StopCentering();
            aimInputHoriz = 1f;
        }
        bool aimingHoriz = aimingLeft || aimingRight;
        if (aimingHoriz)
        {
            this._SetSwivelX(aimInputHoriz, swivelXActiveSens);
        }

        bool isAimingKeyboard = (aimingLeft || aimingRight || aimingVert || aimingHoriz);
        
        bool linearAiming = !(isAimingKeyboard);
        // Recentering starts only on the frame the key is pressed and only with no aim key held;
        // on that frame this method does not set the camera. On other frames the camera follows
        // the swivel angles, and while centering runs, the coroutine overwrites the local rotation
        // after Update.
        if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.Recenter) && linearAiming)
        {
            this.CenterTurret();
        } else
        {
            cameraTransform.rotation = this.controller.tankProps.rigidBody.rotation * Quaternion.Euler(swivelY, swivelX, 0);
        }
    }

    /// <summary>
    /// With neither isAimingHoriz nor isAimingVert set, the distance is the combined angle √(x² +
    /// y²); with only horizontal set it is |swivelY|, with only vertical it is |swivelX|, and with
    /// both set it is 0.
    /// </summary>
    private float _getReCenterDistance()
    {
        float reCenterDist = 0f;

        //Both
        if (!this.isAimingHoriz && !this.isAimingVert)
        {
            reCenterDist = Mathf.Abs(Mathf.Sqrt(swivelX * swivelX + swivelY * swivelY));
        }

        //Horiz
        if (this.isAimingHoriz && !this.isAimingVert)
        {
            reCenterDist = Mathf.Abs(Mathf.Sqrt(swivelY * swivelY));
        }

        //Vert
        if (!this.isAimingHoriz && this.isAimingVert)
        {
            reCenterDist = Mathf.Abs(Mathf.Sqrt(swivelX * swivelX));
        }

        return reCenterDist;
    }

    public void CenterTurret()
    {
        float reCenterDist = this._getReCenterDistance();

        // Time scales with distance: 90 degrees off with turretRecenterTimer 2 gives 90 / 180 × 2
        // = 1 second.
        float centerRate = reCenterDist / 180f; //How far along the circle it is
        float time = centerRate * controller.tankProps.turretRecenterTimer;

        // The running routine must be stopped first, because centerTransform exits at once while
        // isCentering is set.
        if (this.isCentering) 
        {
            StopCoroutine(this.centerRoutine);
            this.isCentering = false;
        }

        this.centerRoutine = centerTransform(time);
        StartCoroutine(this.centerRoutine);
    }
    private IEnumerator centerTransform(float duration)
    {
        if (this.isCentering) yield break;

        this.isCentering = true;
        this.rotationStopped = false;

        //Vars to later compare to see if center was interrupted or not
        bool wasAimingHoriz = this.isAimingHoriz;
        bool wasAimingVert = this.isAimingVert;

        Quaternion currentRot = this.cameraTransform.localRotation;
        float swivelX0 = this.swivelX;
        float swivelY0 = this.swivelY;
        // The target is the full center, unless exactly one aiming flag is set; then the flagged
        // axis keeps its captured angle. The same flags decide which swivel values are eased and
        // which are left unchanged.
        Quaternion newQuat = Quaternion.Euler(0, 0, 0);

        if (wasAimingHoriz && !wasAimingVert)
        {
            newQuat = Quaternion.Euler(0, swivelX0, 0);
        }
        if (!wasAimingHoriz && wasAimingVert)
        {
            newQuat = Quaternion.Euler(swivelY0, 0, 0);
        }

        float progress = 0f;
        float counter = 0f;
        while (counter < duration)
        {
            float deltaTime = Time.deltaTime;
            // Holding precision slows recentering by the same per-tank factor used for aiming, so
            // a factor of 0.1 makes it take ten times as long.
            if (CustomInputManager.Singleton.GetKey(KeybindingActions.Precision))
            {
                float precAimSensMod = 0.1f;
                ushort currentTankId = NetworkManager.Singleton.playerController.tankSelector.currentTankId;
                if (currentTankId == (int)TankSelector.Tanks.Jackal)
                {
                    precAimSensMod = UserPrefs.Singleton.userOptions.PrecAimSensJackal;
                }
                if (currentTankId == (int)TankSelector.Tanks.Lite)
                {
                    precAimSensMod = UserPrefs.Singleton.userOptions.PrecAimSensLite;
                }
                if (currentTankId == (int)TankSelector.Tanks.Phantom)
                {
                    precAimSensMod = UserPrefs.Singleton.userOptions.PrecAimSensPhantom;
                }
                if (currentTankId == (int)TankSelector.Tanks.Mammoth)
                {
                    precAimSensMod = UserPrefs.Singleton.userOptions.PrecAimSensMammoth;
                }

                deltaTime *= precAimSensMod; //Low sensitivity for precision rotation
            }
            counter += deltaTime;
            progress = counter / duration;

            // The loop exits before applying a step past the end, and the snap to zero after the
            // loop finishes the move.
            if (progress > 1f) break;

            this.cameraTransform.localRotation = Quaternion.Slerp(currentRot, newQuat, progress);

            this.swivelX = wasAimingHoriz ? swivelX0 : swivelX0 * (1 - progress);
            this.swivelY = wasAimingVert ? swivelY0 : swivelY0 * (1 - progress);

            bool moveLeft = false;
            bool moveRight = false;
            bool moveUp = false;
            bool moveDown = false;

            if (!wasAimingHoriz)
            {
                moveLeft = CustomInputManager.Singleton.GetKey(KeybindingActions.AimLeft);
                moveRight = CustomInputManager.Singleton.GetKey(KeybindingActions.AimRight);
            }

            if (!wasAimingVert)
            {
                moveUp = CustomInputManager.Singleton.GetKey(KeybindingActions.AimUp);
                moveDown = CustomInputManager.Singleton.GetKey(KeybindingActions.AimDown);
            }

            // Pressing an aim key for an axis being centered interrupts the routine and leaves the
            // camera and swivel angles where they are.
            if (moveLeft || moveRight || moveUp || moveDown)
            {
                this.rotationStopped = true;
                break;
            }

            yield return null;
        }

        this.isCentering = false;

        // After an uninterrupted run the centered swivels are set exactly to zero; a duration of
        // zero or less skips the loop and snaps straight there.
        if (!this.rotationStopped)
        {
            if (!wasAimingHoriz) this.swivelX = 0f;
            if (!wasAimingVert) this.swivelY = 0f;
        }
    }

}
