/*
 * Flies a spectator camera from keyboard input while the local player controller is in spectator
 * mode. Update asks GetBaseInput for a velocity and translates along it, scaled by mainSpeed and
 * frame time. GetBaseInput keeps per-axis speeds in serialized fields that persist between frames:
 * they ramp up while keys are held, coast back to zero when released, and stay within the max
 * limits. It also applies look rotation straight to the transform as a side effect. Holding Left
 * Shift multiplies every ramp rate by shiftMulti.
 */
using UnityEngine;

public class CameraFly : MonoBehaviour
{

    public float rotSens;
    public float maxRotSpeed;

    public float strafeSens;
    public float maxStrafeSpeed;

    public float mainSpeed = 5.0f; //regular speed
    public float shiftMulti;
    public float maxShift = 100.0f; //Maximum speed when holdin gshift
    public float camSens = 0.15f; //How sensitive it with mouse




    /// <summary>
    /// Current yaw and pitch speeds in degrees, added to the local Euler angles once per frame and
    /// kept between -maxRotSpeed and maxRotSpeed.
    /// </summary>
    [SerializeField] float lookSpeedLR;
    [SerializeField] float lookSpeedUD;

    /// <summary>
    /// Current per-axis velocities: FB becomes local X, UD local Y and LR local Z of the vector
    /// GetBaseInput returns.
    /// </summary>
    [SerializeField] float strafeSpeedFB;
    [SerializeField] float strafeSpeedLR;
    [SerializeField] float strafeSpeedUD;



    /// <summary>
    /// Start overwrites these five fields, so any Inspector values for them are replaced at
    /// runtime.
    /// </summary>
    private void Start()
    {
        rotSens = 0.2f;
        maxRotSpeed = 10f;

        strafeSens = 0.4f;
        maxStrafeSpeed = 10f;

        shiftMulti = 4f;

    }

    void Update()
    {
        if (NetworkManager.Singleton.playerController.inSpecMode)
        {
            // ADD BASE MOVEMENT
            Vector3 vaddMove = GetBaseInput();
            // A zero vector means every axis has coasted to rest, so no Translate happens that
            // frame.
            if (vaddMove.sqrMagnitude > 0)
            {
                // For example, a speed of 10 on one axis with mainSpeed 5 at 60 fps moves about
                // 0.83 units this frame (10 × 5 / 60).
                vaddMove = vaddMove * mainSpeed;
                
                vaddMove = vaddMove * Time.deltaTime;

                // Translate defaults to Space.Self, so the motion follows the camera's current
                // facing.
                transform.Translate(vaddMove); // camera not followed relative to world

            }
        }
    }

    private Vector3 GetBaseInput()
    { //returns the basic values, if it's 0 than it's not active.

        // The boost applies to acceleration and decay rates, not to the speed cap, which stays
        // maxStrafeSpeed.
        bool isBoost = Input.GetKey(KeyCode.LeftShift);

        float boostedStrafeSens = strafeSens;
        if (isBoost)
        {
            boostedStrafeSens = strafeSens * shiftMulti;
        }

        // The Up and Down arrows drive the Z axis. Holding both cancels their increments but still
        // counts as input, so the speed does not decay.
        bool isSpeedingR = false;
        if (Input.GetKey(KeyCode.UpArrow))
        {
            strafeSpeedLR += Time.deltaTime * boostedStrafeSens;
            isSpeedingR = true;


        }
        if (Input.GetKey(KeyCode.DownArrow))
        {
            strafeSpeedLR -= Time.deltaTime * boostedStrafeSens;
            isSpeedingR = true;

        }
        // The clamp runs after both keys are applied, so holding a key at the cap leaves the speed
        // at exactly ±maxStrafeSpeed.
        strafeSpeedLR = Mathf.Clamp(strafeSpeedLR, -maxStrafeSpeed, maxStrafeSpeed);

        if (!isSpeedingR)
        {
            if (strafeSpeedLR > 0f)
            {
                // Coasting subtracts deltaTime × sens × (|speed| + 1), so faster speeds slow down
                // faster. For example, speed 10 with sens 0.4 and deltaTime 0.02 drops by 0.088 to
                // 9.912. The clamp to zero stops it overshooting into the opposite sign.
                strafeSpeedLR = strafeSpeedLR - (Time.deltaTime * boostedStrafeSens * (Mathf.Abs(strafeSpeedLR) + 1));

                strafeSpeedLR = Mathf.Clamp(strafeSpeedLR, 0f, maxStrafeSpeed);

            }

            if (strafeSpeedLR < 0f)
            {
                strafeSpeedLR = strafeSpeedLR + (Time.deltaTime * boostedStrafeSens * (Mathf.Abs(strafeSpeedLR) + 1));

                strafeSpeedLR = Mathf.Clamp(strafeSpeedLR, -maxStrafeSpeed, 0f);

            }
        }

        // D and A drive the X component, with the same ramp, clamp and coasting rules as the Z
        // axis above.
        bool isSpeedingF = false;
        if (Input.GetKey(KeyCode.D))
        {
            strafeSpeedFB += Time.deltaTime * boostedStrafeSens;
            isSpeedingF = true;


        }
        if (Input.GetKey(KeyCode.A))
        {
            strafeSpeedFB -= Time.deltaTime * boostedStrafeSens;
            isSpeedingF = true;

        }
        strafeSpeedFB = Mathf.Clamp(strafeSpeedFB, -maxStrafeSpeed, maxStrafeSpeed);

        if (!isSpeedingF)
        {
            if (strafeSpeedFB > 0f)
            {
                strafeSpeedFB = strafeSpeedFB - (Time.deltaTime * boostedStrafeSens * (Mathf.Abs(strafeSpeedFB) + 1));

                strafeSpeedFB = Mathf.Clamp(strafeSpeedFB, 0f, maxStrafeSpeed);

            }

            if (strafeSpeedFB < 0f)
            {
                strafeSpeedFB = strafeSpeedFB + (Time.deltaTime * boostedStrafeSens * (Mathf.Abs(strafeSpeedFB) + 1));

                strafeSpeedFB = Mathf.Clamp(strafeSpeedFB, -maxStrafeSpeed, 0f);

            }
        }


        // Space and Left Control drive the Y component in the same way.
        bool isSpeedingUD = false;
        if (Input.GetKey(KeyCode.Space))
        {
            strafeSpeedUD += Time.deltaTime * boostedStrafeSens;
            isSpeedingUD = true;


        }
        if (Input.GetKey(KeyCode.LeftControl))
        {
            strafeSpeedUD -= Time.deltaTime * boostedStrafeSens;
            isSpeedingUD = true;

        }
        strafeSpeedUD = Mathf.Clamp(strafeSpeedUD, -maxStrafeSpeed, maxStrafeSpeed);

        if (!isSpeedingUD)
        {
            if (strafeSpeedUD > 0f)
            {
                strafeSpeedUD = strafeSpeedUD - (Time.deltaTime * boostedStrafeSens * (Mathf.Abs(strafeSpeedUD) + 1));

                strafeSpeedUD = Mathf.Clamp(strafeSpeedUD, 0f, maxStrafeSpeed);

            }

            if (strafeSpeedUD < 0f)
            {
                strafeSpeedUD = strafeSpeedUD + (Time.deltaTime * boostedStrafeSens * (Mathf.Abs(strafeSpeedUD) + 1));

                strafeSpeedUD = Mathf.Clamp(strafeSpeedUD, -maxStrafeSpeed, 0f);

            }
        }

        // The components go in X, Y, Z order, so the field names do not match the axes they feed.
        Vector3 p_Velocity = new Vector3(strafeSpeedFB, strafeSpeedUD, strafeSpeedLR);

        //---------------------------------------------------------------------------------------------------------

        bool isBoostRot = Input.GetKey(KeyCode.LeftShift);

        float boostedRotSens = rotSens;
        if (isBoostRot)
        {
            boostedRotSens = rotSens * shiftMulti;
        }

        // Rotation adds the look speeds to the current local Euler angles each frame, and this
        // step is not multiplied by deltaTime.
        Vector3 oldRot = transform.localEulerAngles;

        bool isSpeedingLR = false;
        if (Input.GetKey(KeyCode.LeftArrow))
        {
            lookSpeedLR -= Time.deltaTime * boostedRotSens;
            isSpeedingLR = true;

        }
        if (Input.GetKey(KeyCode.RightArrow))
        {
            lookSpeedLR += Time.deltaTime * boostedRotSens;
            isSpeedingLR = true;

        }
        lookSpeedLR = Mathf.Clamp(lookSpeedLR, -maxRotSpeed, maxRotSpeed);

        if (!isSpeedingLR)
        {
            if (lookSpeedLR > 0f)
            {
                // Look coasting is linear, unlike strafe coasting. For example, a yaw speed of 10
                // at sens 0.2 takes 50 seconds to stop, whatever the frame rate.
                lookSpeedLR = lookSpeedLR - (Time.deltaTime * boostedRotSens);
                lookSpeedLR = Mathf.Clamp(lookSpeedLR, 0f, maxRotSpeed);

            }

            if (lookSpeedLR < 0f)
            {
                lookSpeedLR = lookSpeedLR + (Time.deltaTime * boostedRotSens);
                lookSpeedLR = Mathf.Clamp(lookSpeedLR, -maxRotSpeed, 0f);

            }
        }

        bool isSpeedingLookUD = false;
        // S increases the X angle and W decreases it, with the same ramp and decay as yaw.
        if (Input.GetKey(KeyCode.S))
        {
            lookSpeedUD += Time.deltaTime * boostedRotSens;
            isSpeedingLookUD = true;


        }
        if (Input.GetKey(KeyCode.W))
        {
            lookSpeedUD -= Time.deltaTime * boostedRotSens;
            isSpeedingLookUD = true;

        }
        lookSpeedUD = Mathf.Clamp(lookSpeedUD, -maxRotSpeed, maxRotSpeed);

        if (!isSpeedingLookUD)
        {
            if (lookSpeedUD > 0f)
            {
                lookSpeedUD = lookSpeedUD - (Time.deltaTime * boostedRotSens);
                lookSpeedUD = Mathf.Clamp(lookSpeedUD, 0f, maxRotSpeed);

            }

            if (lookSpeedUD < 0f)
            {
                lookSpeedUD = lookSpeedUD + (Time.deltaTime * boostedRotSens);
                lookSpeedUD = Mathf.Clamp(lookSpeedUD, -maxRotSpeed, 0f);

            }
        }
        // Z is carried over unchanged, so the camera never rolls. Pitch has no limit here.
        transform.localEulerAngles = new Vector3(oldRot.x + lookSpeedUD, 
            oldRot.y + lookSpeedLR, oldRot.z);

        // Only the strafe velocity is returned; rotation has already been applied above.
        return p_Velocity;
    }
}
