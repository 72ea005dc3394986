/*
 * Drives a player tank's rigidbody from keyboard and joystick input. Update handles one-shot
 * actions: the air boost impulse, kill throttle, and starting the turbo coroutine. FixedUpdate
 * either runs the thrusters path and returns early, or runs the ground check and then the
 * throttle, turning and flipping handlers that the _Valid*Mode predicates allow. Throttle is kept
 * in movementSpeed and yaw in turningRate; both persist between steps, and FixedUpdate turns them
 * into a forward acceleration and a MoveRotation. _groundCheck casts rays under the hull to set
 * grounding, average a ground normal, apply self-righting torque and detect recon and fast-lane
 * surfaces, writing all results into the shared controller.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Expects controller to be assigned before the first Update or FixedUpdate, since most paths
/// dereference it and its tankProps, tankModules and playerHealth members without checks.
/// </summary>
public class MovementController : MonoBehaviour {

	#region Properties

	[Header("References")]
	public Controller controller;

	/// <summary>
	/// Used only by _GroundCheckTurning; the main _groundCheck casts use groundingMask, which Awake
	/// assigns.
	/// </summary>
	public LayerMask groundMask;

	[Header("Public Externals")]
	public bool moving;
	[SerializeField] private float _movementSpeed;
	/// <summary>
	/// Full 3D speed, refreshed near the end of FixedUpdate and read by _SetTankSound. It is not
	/// refreshed on steps where the thrusters path returns early.
	/// </summary>
	public float tankVelocity;
	/// <summary>
	/// Horizontal speed only: the magnitude of the velocity's x and z components, ignoring vertical
	/// motion.
	/// </summary>
	public float tankVelocity2D;
	/// <summary>
	/// Yaw in degrees applied each physics step through Quaternion.Euler. It persists between steps
	/// and is built up or decayed by _TurningHandler and _TurningClamped.
	/// </summary>
	public float turningRate;
	public bool isFlipping;
	/// <summary>
	/// Set once groundedTurning is seen and cleared by each air boost.
	/// </summary>
	private bool _airBoostWarmedUp;
	
	public float movementSpeed {
		get { return _movementSpeed; }
		set {
			// The UI is updated only when the value actually changes. It shows 0 whenever moving
			// is false, so with movementSpeed 0.5 and moving false the display reads 0. Several
			// callers set moving after movementSpeed, so the UI reflects moving as it stood when
			// the speed was set.
			if (_movementSpeed != value) {
				
				_movementSpeed = value;
				
				if (SpeedUI.Singleton != null) {
					var movementSpeedScaled = moving ? 1 : 0;
					var movementSpeedUI = movementSpeed * movementSpeedScaled;
					SpeedUI.Singleton.SetSpeedUI(movementSpeedUI);
				}
				
			}
		}
	}

	[Header("UI Variables")]
	[SerializeField] private float _flippingThrustersTimer;

	public float flippingThrustersTimer {
		get { return _flippingThrustersTimer; }
		set {
			// Unlike movementSpeed, this setter pushes to the UI on every assignment, including
			// the per-step reset in _Reset.
			_flippingThrustersTimer = value;

			if (FlippingUI.Singleton != null) {
				FlippingUI.Singleton.UpdateTimer(value);
			}
		}
	}
	
	public AudioSource airBoostSound;
	/// <summary>
	/// up.y recorded when the surface orientation last changed; _GroundCheck compares against it to
	/// count steady steps.
	/// </summary>
	private float cachedSurfaceYVector;
	/// <summary>
	/// Counts consecutive ground-check steps during which up.y stayed within 0.01 of
	/// cachedSurfaceYVector. It resets to 0 on any larger change or when airborne.
	/// </summary>
	public uint flatSurfaceTimer;
	
	private LayerMask groundingMask;
	
	private IEnumerator levelOutRoutine;

	[SerializeField] private bool levelingOut;

	/// <summary>
	/// Kept so that _RocketsHandler can stop a running turbo when thrusters engage.
	/// </summary>
	private IEnumerator turboRoutine;

	#endregion

	#region Command Modifiers - Single Frame setter/getter actions

	 private static MovementController _singleton;

	/// <summary>
	/// The first instance to run Awake is kept. A later, different instance has its component
	/// destroyed and is never stored. The setter is private, so only Awake assigns it.
	/// </summary>
	public static MovementController Singleton {
		get => _singleton;
		private set {
			if (_singleton == null) {
				_singleton = value;
			}
			else if (_singleton != value) {

				Debug.Log($"NetworkManager instance already exists, destroying duplicate!");
				Destroy(value);
			}
		}
	}

	private void Awake() {
		Singleton = this;
		// Raw layer bitmask for every _groundCheck raycast; each set bit enables one layer.
		groundingMask = -1879047679;
	}

	#endregion

	#region Control handlers

	/// <summary>
	/// Set when ThrottleZeroClamp brings throttle to exactly 0. While it is set, held
	/// Forward/Reverse keys no longer change movementSpeed; Update clears it when either key is
	/// released.
	/// </summary>
	[SerializeField] private bool _inDeadZone;
	[SerializeField] private bool _inTurboMode;
	/// <summary>
	/// +1 for right and -1 for left, taken from the most recent turn input. _TurningClamped and the
	/// reversal boost use it to tell which way the tank is being steered.
	/// </summary>
	[SerializeField] private float _lastTurnDirection;

	/// <summary>
	/// These five flags cache the last result of each mode predicate. They are serialized for
	/// inspection only.
	/// </summary>
	[SerializeField] private bool _validFlippingMode;
	[SerializeField] private bool _validMovementMode;
	[SerializeField] private bool _validThrustersMode;
	[SerializeField] private bool _validThrustersBoostMode;
	[SerializeField] private bool _validTurningMode;

	/// <summary>
	/// Seconds left before another air boost. FixedUpdate counts it down, and
	/// ValidThurstersBoostMode needs it below 0.
	/// </summary>
	public float airBoostCoolDown;
	/// <summary>
	/// Codes 0 to 7 step clockwise from forward: 0 forward, 1 forward-right, 2 right, 3 back-right,
	/// 4 back, 5 back-left, 6 left, 7 forward-left.
	/// </summary>
	public int lastAirBoostDirecton;
	public bool justUsedAirBoost;
	/// <summary>
	/// Written by _groundCheck from the central ray hitting a layer 31 surface.
	/// </summary>
	public bool onFastLane;
	public bool onFastLaneBoost;
	private void Update() {
		// The fast-lane extra push applies only while normal movement mode is valid, so it stops
		// during turbo, when upside down or when airborne.
		onFastLaneBoost = _ValidMovementMode() && onFastLane;
		if (_inDeadZone) {
			if (CustomInputManager.Singleton.GetKeyUp(KeybindingActions.Forward) || CustomInputManager.Singleton.GetKeyUp(KeybindingActions.Reverse)) {
				_inDeadZone = false;
			}
		}

		_airBoostWarmedUp = _airBoostWarmedUp || controller.groundedTurning;
		// Stays true after a boost until the cooldown falls to 2.5 seconds or less.
		justUsedAirBoost = justUsedAirBoost && airBoostCoolDown > 2.5f;
		if (controller.playerHealth.isAlive) {

			// Fires only on the key-down frame. Holding the key does not repeat the boost.
			if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.ThrustersBoost)) {
				_validThrustersBoostMode = ValidThurstersBoostMode();
				if (_validThrustersBoostMode) {
					var boostDirectionVector = new Vector3(0,0, 1);
					bool boostForward = CustomInputManager.Singleton.GetKey(KeybindingActions.Forward);
					bool boostReverse = CustomInputManager.Singleton.GetKey(KeybindingActions.Reverse);
					// If Forward and Reverse are both held, reverse wins and z becomes -1.
					if (boostReverse) {
						boostDirectionVector *= -1;
					}
					if (!boostForward && !boostReverse) {
						boostDirectionVector *= 0;
					}
					
					var boostRotationVector = new Vector3(1,0,0);

					var boostTurnLeft = CustomInputManager.Singleton.GetKey(KeybindingActions.TurnLeft);
					var boostTurnRight = CustomInputManager.Singleton.GetKey(KeybindingActions.TurnRight);
					
					
					// If TurnLeft and TurnRight are both held, left wins and x becomes -1.
					if (boostTurnLeft) {
						boostRotationVector *= -1;
					}
					
					if (!boostTurnLeft && !boostTurnRight) {
						boostRotationVector *= 0;
					}
					// Normalizing keeps diagonal boosts at the same strength: forward plus right
					// gives (0.707, 0, 0.707) rather than length 1.41.
					var boostVector = (boostDirectionVector + boostRotationVector).normalized;
					
					var boostPacketOrientation = boostVector.z;
					if (boostPacketOrientation > 0) {
						if (boostVector.x < 0) {
							lastAirBoostDirecton = 7;
						} else if (boostVector.x > 0) {
							lastAirBoostDirecton = 1;
						} else {
							lastAirBoostDirecton = 0;
						}
					} 
					else if (boostPacketOrientation < 0) {
						if (boostVector.x < 0) {
							lastAirBoostDirecton = 5;
						} else if (boostVector.x > 0) {
							lastAirBoostDirecton = 3;
						} else {
							lastAirBoostDirecton = 4;
						}
					}
					else if (boostVector.x < 0) {
						lastAirBoostDirecton = 6;
					} else if (boostVector.x > 0) {
						lastAirBoostDirecton = 2;
					}
					
					
					// With no direction keys held, the boost follows current motion. The sign of
					// the horizontal dot product between the hull's forward and its velocity picks
					// forward (code 0) or backward (code 4).
					if (!boostForward && !boostReverse && !boostTurnLeft && !boostTurnRight) {
						boostVector = new Vector3(0,0, 1);

						var velocity = controller.playerTank.GetComponent<Rigidbody>().linearVelocity;

						var dot = controller.playerTank.transform.forward.x * velocity.x +
						          controller.playerTank.transform.forward.z * velocity.z;

						if (dot < 0) {
							boostVector *= -1;
							lastAirBoostDirecton = 4;
						}
						else {
							lastAirBoostDirecton = 0;
						}
					}
					// AddRelativeForce works in local space, so boostVector.z pushes along the
					// tank's own forward axis. Impulse mode applies it as an instant velocity
					// change scaled by mass.
					controller.playerTank.GetComponent<Rigidbody>().AddRelativeForce(boostVector * ImpulseParams.Singleton.airBoostPower, ForceMode.Impulse);
					// Each boost consumes one charge and a fixed amount of fuel, and restarts the
					// cooldown.
					controller.tankModules.airBoosts--;
					controller.tankModules.thrustersFuel -= GameParams.airBoostFuelUse;
					airBoostCoolDown = GameParams.airBoostCoolDownTimer;
					airBoostSound.Play();
					_airBoostWarmedUp = false;
					justUsedAirBoost = true;
					InventoryUI.Singleton.UpdateConsumablesText();
				}
			}
			
			
			if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.KillThrottle)) {
				// Kill throttle is ignored while turbo is active. Because of the else-if, Turbo is
				// not checked on a frame where kill throttle was pressed.
				if (!controller.turboActive) {
					movementSpeed = 0f;
				}
			}
			else if (CustomInputManager.Singleton.GetKeyDown(KeybindingActions.Turbo) && !_inTurboMode && _ValidTurboMode()) {
				
				// The routine is stored so that _RocketsHandler can stop it.
				turboRoutine = TurboBoost();
				StartCoroutine(turboRoutine);
			}
		}
	}

	private void FixedUpdate() {

		// Inside FixedUpdate, Time.deltaTime returns the fixed step, so the cooldown counts down
		// in seconds.
		airBoostCoolDown -= Time.deltaTime;
		// Refreshes the consumables text on every step through the countdown and for a short tail
		// past zero, while fuel remains.
		if (airBoostCoolDown > -.1f && controller.tankModules.thrustersFuel > 0) {
			InventoryUI.Singleton.UpdateConsumablesText();
		}
		
		// Resets the angular velocity cap each step. _SetGroundParams, _SetZeroDrag or
		// _SetUpsideDownParams may raise it later in the same step.
		controller.tankProps.rigidBody.maxAngularVelocity = controller.tankProps.defaultMaxAngularVelocity;
		
		if (controller.playerHealth.isAlive) {

			// Thrusters take over the whole step. The return skips the ground check, the handlers,
			// the velocity readout, propulsion and the yaw rotation.
			if (CustomInputManager.Singleton.GetKey(KeybindingActions.Thrusters)) {
				_validThrustersMode = _ValidThrustersMode();
				if (_validThrustersMode) {
					_RocketsHandler();
					return;
				}
			}

			controller.playerSounds.rocketAudioSource.volume = 0;
			controller.usingThrusters = false;
			
			// _GroundCheck must run first, because _SetGroundParams and every mode predicate below
			// read the grounded, groundedTurning and upsideDown flags it writes.
			_GroundCheck();
			_SetGroundParams();

			_validMovementMode = _ValidMovementMode();
			if (_validMovementMode) {
				_MovementHandler();
			}

			_validTurningMode = _ValidTurnMode();
			if (_validTurningMode) {
				_TurningHandler();
			}

			_validFlippingMode = _ValidFlippingMode();
			if (_validFlippingMode) {
				_FlippingHandler();
			} else isFlipping = false;
		}

		tankVelocity = controller.tankProps.rigidBody.linearVelocity.magnitude;
		tankVelocity2D = Mathf.Sqrt(controller.tankProps.rigidBody.linearVelocity.x * controller.tankProps.rigidBody.linearVelocity.x +
		                          controller.tankProps.rigidBody.linearVelocity.z * controller.tankProps.rigidBody.linearVelocity.z);
			

		// A tank whose up vector points below the horizon loses its throttle.
		if (controller.tankProps.rigidBody.transform.up.y < 0) {
			movementSpeed = 0f;
		}
		
		// Adds an extra 1.1 times the normal drive force on top of the regular push below. In
		// FixedUpdate the deltaTime/fixedDeltaTime ratio is 1.
		if (onFastLaneBoost) {
			controller.tankProps.rigidBody.AddForce(1.1f * controller.playerTank.transform.forward * movementSpeed * _SpeedModifiers(movementSpeed) * _GetCurrentSpeed() * Time.deltaTime / Time.fixedDeltaTime, ForceMode.Acceleration);
		}

		Quaternion turnRotation;
		
		// Without ThrottleZeroClamp, a throttle of 0.2 or less counts as stopped and is zeroed
		// once, on the transition out of moving. With the clamp, any nonzero throttle drives.
		if (!UserPrefs.Singleton.userOptions.ThrottleZeroClamp) {
			if (Mathf.Abs(movementSpeed) > 0.2f) {
				
				moving = true;
					
				// isDragging is 0 when damping is 0, which is how _SetZeroDrag marks the tank
				// airborne, so no drive force is applied in the air. forceMod scales the push by
				// current damping relative to the default: twice the default damping doubles the
				// push.
				var isDragging = controller.tankProps.rigidBody.linearDamping > 0 ? 1f : 0f;
				var forceToAdd = controller.playerTank.transform.forward * movementSpeed * _SpeedModifiers(movementSpeed) * _GetCurrentSpeed() * Time.deltaTime / Time.fixedDeltaTime;
				var forceMod = controller.tankProps.rigidBody.linearDamping / controller.tankProps.defaultDrag;
				
				controller.tankProps.rigidBody.AddForce(forceToAdd * isDragging * forceMod ,ForceMode.Acceleration);
				_SetTankSound();
				
			} else {
				if (moving) {
					movementSpeed = 0f;
					moving = false;
					_SetTankSound();
				}

				if (controller.grounded) {
					_SetTankSound();
				}
			}
		} else {
			
			if (Mathf.Abs(movementSpeed) > 0) {
				
				
					moving = true;
					
					var isDragging = controller.tankProps.rigidBody.linearDamping > 0 ? 1f : 0f;
					var forceToAdd = controller.playerTank.transform.forward * movementSpeed * _SpeedModifiers(movementSpeed) * _GetCurrentSpeed() * Time.deltaTime / Time.fixedDeltaTime;
					var forceMod = controller.tankProps.rigidBody.linearDamping / controller.tankProps.defaultDrag;
				
					controller.tankProps.rigidBody.AddForce(forceToAdd * isDragging * forceMod ,ForceMode.Acceleration);
					_SetTankSound();
				
				
			} else {
				moving = false;
				_SetTankSound();
			}
		}

		// These multiplicative decays run after _TurningHandler, so they stack with it. At 0.96
		// per step, a turn rate falls to about 0.66 of its value after 10 steps.
		if (controller.playerPower.currentBattery == 0) {
			turningRate *= 0.96f;
		}

		if (controller.holdingFlagColorId > 0) {
			turningRate *= 0.98f;
		}

		if (controller.tankSelector.currentTankId == 3) {
			turningRate *= 0.987f;
		}
			
		// Right-multiplying the rotation yaws the tank about its own up axis. This runs every
		// step, even when the tank is dead, using whatever turningRate remains.
		turnRotation = Quaternion.Euler(0f, turningRate, 0f);


		controller.tankProps.rigidBody.MoveRotation(controller.tankProps.rigidBody.rotation * turnRotation);
	}


#endregion

	#region Movement functional handlers

	/// <summary>
	/// Runs only while controller.upsideDown is set. _SetUpsideDownParams zeroes throttle and yaw,
	/// and input is ignored until flippingThrustersTimer, last refilled by _Reset, counts below 0.
	/// </summary>
	void _FlippingHandler() {
		
		_SetUpsideDownParams();
		
		flippingThrustersTimer -= Time.deltaTime;

		if (flippingThrustersTimer < 0) {
			
			var flippingInputValueRotation = 0f;
			isFlipping = false;
			var flippingState = false;
			var flipTorqueRotation = Input.GetAxis("TurningJS");
			// Inputs are checked in order, and later matches overwrite earlier ones, so TurnLeft
			// wins over TurnRight and over the stick.
			if (flipTorqueRotation > UserPrefs.Singleton.userOptions.JoystickDeadZoneTurning) {
				flippingInputValueRotation = - 1f;
				flippingState = true;
				isFlipping = true;
			}

			if (flipTorqueRotation < -UserPrefs.Singleton.userOptions.JoystickDeadZoneTurning) {
				flippingInputValueRotation = 1f;
				flippingState = true;
				isFlipping = true;
			}
			
			if (CustomInputManager.Singleton.GetKey(KeybindingActions.TurnRight)) {
				flippingInputValueRotation = -1f;
				flippingState = true;
				isFlipping = true;
			}

			if (CustomInputManager.Singleton.GetKey(KeybindingActions.TurnLeft)) {
				flippingInputValueRotation = 1f;
				flippingState = true;
				isFlipping = true;
			}

			if (flippingState) {
				// Pushes toward world up in proportion to how far the hull is from upright.
				// Upright gives 0; fully inverted gives 0.5 × (0,2,0) = (0,1,0).
				var towardToUpVector = 0.5f * (Vector3.up - controller.tankProps.rigidBody.transform.up);
				// Applies roll torque about the local z axis, plus a sideways shove along local
				// right.
				controller.tankProps.rigidBody.AddRelativeTorque(new Vector3(0,0, flippingInputValueRotation * controller.tankProps.flipTorque), ForceMode.Impulse);
				controller.tankProps.rigidBody.AddForce(flippingInputValueRotation * controller.tankProps.rigidBody.transform.right *  controller.tankProps.flipTorqueRight * Time.deltaTime, ForceMode.Force);
				controller.tankProps.rigidBody.AddForce(towardToUpVector * controller.tankProps.flipTorqueUp * Time.deltaTime, ForceMode.Force);
			}
			else {
				
				// A pitch flip is tried only when there is no roll input. It uses 1.5 times the
				// torque about local x, and Reverse wins over Forward.
				var flippingState2 = false;
				
				if (CustomInputManager.Singleton.GetKey(KeybindingActions.Forward)) {
					flippingInputValueRotation = 1;
					flippingState2 = true;
				}

				if (CustomInputManager.Singleton.GetKey(KeybindingActions.Reverse)) {
					flippingInputValueRotation = -1;
					flippingState2 = true;
				}

				if (flippingState2) {
				
					var towardToUpVector = 0.5f * (Vector3.up - controller.tankProps.rigidBody.transform.up);
					controller.tankProps.rigidBody.AddRelativeTorque(new Vector3(1.5f * flippingInputValueRotation * controller.tankProps.flipTorque ,0, 0), ForceMode.Impulse);
					controller.tankProps.rigidBody.AddForce(flippingInputValueRotation * controller.tankProps.rigidBody.transform.forward*  controller.tankProps.flipTorqueRight * Time.deltaTime, ForceMode.Force);
					controller.tankProps.rigidBody.AddForce(towardToUpVector * controller.tankProps.flipTorqueUp * Time.deltaTime, ForceMode.Force);
				}
			}
		}

		// Clamps the timer at 0 so the UI never shows a negative countdown.
		if (flippingThrustersTimer < 0) {
			flippingThrustersTimer = 0;
		}
	}

	/// <summary>
	/// The parameter shadows the turningRate field and defaults to 1, so current callers get an
	/// unscaled step. Only forward throttle enlarges it: movementSpeed 0.8 gives a speedMod of 1.1.
	/// </summary>
	float _GetTurnIncrement(float turningRate = 1f) {
		var speedMod = 1f;
		if (movementSpeed > 0) {
			speedMod += (movementSpeed) / 8;
		}
		
		return speedMod * controller.tankProps.turningAcceleration * Time.deltaTime * controller.tankProps.turningSpeed * turningRate;
	}

	/// <summary>
	/// Resets fast-lane and recon state at entry so that values from the previous step don't
	/// survive. groundNormal is a weighted mean of the hit normals: centre weight 1, front centre
	/// 0.6 (counting 2 contacts), front corners 0.3 each, sides 0.6 each, back centre 0.8 (2
	/// contacts), back corners 0.4 each.
	/// </summary>
	void _groundCheck(out bool onGround, out Vector3 groundNormal, out int numContactPoints) {
		
		onGround = false;

		bool onReconValidSurface = false;

		onFastLane = false;
		controller.onReconColorId = 0;
		
		_ResetReconParams();

		numContactPoints = 0;
		groundNormal = Vector3.zero;
		float numgNorms = 0;

		var castDist = controller.tankProps.groundCastDistanceTorque;
		var tankRigidBody = controller.tankProps.rigidBody;

		RaycastHit hit;

		var tankPosition = tankRigidBody.position;

		var tankRigidBodyTransform = tankRigidBody.transform;
		
		// Points along the tank's local down. A y above 0.1 means the tank is
		// inverted.
		Vector3 downVector = -tankRigidBodyTransform.up;
		Vector3 fwVector = tankRigidBodyTransform.forward;
		Vector3 rightVector = tankRigidBodyTransform.right;

		// Probe points sit 1.2 units ahead of and 0.5 behind the centre, with corners 0.5 to
		// either side.
		var recalibrationRange = 1.2f;
		
		var fwTorqueCheckPos = tankPosition + recalibrationRange * fwVector;
		var bkTorqueCheckPos = tankPosition - 0.5f * fwVector;
		var lrTorqueCheckPosOffset = 0.5f * rightVector;
		
		
		
		// The first ray casts along local up. Ground hit there while inverted means the tank is
		// lying on its roof; upright, a hit there is overhead and the casts below still run.
		if (Physics.Raycast(tankPosition, -downVector, out hit, controller.tankProps.groundCastDistance * 1.5f,
			    groundingMask) && downVector.y > 0.1f) {
			// On this roof-landing path the tank counts as grounded using only this hit's normal.
			// Every other cast, including the recon probes, is skipped, and numContactPoints stays
			// 0.
			onGround = true;
			controller.upsideDown = true;
			controller.onRecon = _IsValidRecon(hit);
			groundNormal = hit.normal;
		}
		else {

			if (controller.upsideDown) {
				// upsideDown is cleared only here, once the hull's down vector no longer points
				// upward.
				controller.upsideDown = downVector.y > 0;
			}
			
			var centralTorqueCheck = Physics.Raycast(tankPosition, downVector, out hit, controller.tankProps.groundCastDistanceTorque, groundingMask);
			var wasTorqueChecked = false;
			if (!centralTorqueCheck) {
				wasTorqueChecked = true;
			} 
			else {
				onGround = true;
				groundNormal += hit.normal;
				numgNorms++;
				numContactPoints += 1;
				// Only the central ray checks for a fast lane. It is a fast lane when the layer 31
				// surface's sibling index equals the player's colorId minus 1, or equals 4.
				if (hit.transform.gameObject.layer == 31) {
					var hitSiblingIndex = hit.transform.GetSiblingIndex();
					var colorIndex = controller.config.color.colorId - 1;
					onFastLane = hitSiblingIndex == colorIndex || hitSiblingIndex == 4;
				}
			}

			
			float torqueZVal = 0f;
			float torqueXVal = 0f;
			// Corner rays are cast only when the centre ray at that end misses. Each miss shifts
			// torqueXVal and torqueZVal. For example, with the nose over an edge and all three
			// front rays missing, torqueXVal nets 0 and torqueZVal 2.
			if (!Physics.Raycast(fwTorqueCheckPos, downVector, out hit, controller.tankProps.groundCastDistanceTorque, groundingMask)) {
				
				if (!Physics.Raycast(fwTorqueCheckPos - lrTorqueCheckPosOffset, downVector, out hit,
					    controller.tankProps.groundCastDistanceTorque, groundingMask)) {
					torqueXVal++;
					torqueZVal++;
				}
				else {
					onGround = true;
					groundNormal += 0.3f * hit.normal;
					numgNorms += 0.3f;
					numContactPoints += 1;
				}
				
				if (!Physics.Raycast(fwTorqueCheckPos + lrTorqueCheckPosOffset, downVector, out hit,
					    controller.tankProps.groundCastDistanceTorque, groundingMask)) {
					torqueXVal--;
					torqueZVal++;
				}
				else {
					onGround = true;
					groundNormal += 0.3f * hit.normal;
					numgNorms += 0.3f;
					numContactPoints += 1;
				}
			}
			else {
				onGround = true;
				groundNormal += 0.6f * hit.normal;
				numgNorms += 0.6f;
				numContactPoints += 2;
			}

			if (!Physics.Raycast(tankPosition + lrTorqueCheckPosOffset, downVector, out hit,
				    controller.tankProps.groundCastDistanceTorque,
				    groundingMask)) {
				torqueXVal--;
			}
			else {
				onGround = true;
				groundNormal += 0.6f * hit.normal;
				numgNorms += 0.6f;
				numContactPoints += 1;
			}
			
			if (!Physics.Raycast(tankPosition - lrTorqueCheckPosOffset, downVector, out hit,
				    controller.tankProps.groundCastDistanceTorque,
				    groundingMask)) {
				torqueXVal++;
			}
			else {
				onGround = true;
				groundNormal += 0.6f * hit.normal;
				numgNorms += 0.6f;
				numContactPoints += 1;
			}
			
			if (!Physics.Raycast(bkTorqueCheckPos, downVector, out hit, controller.tankProps.groundCastDistanceTorque, groundingMask)) {
				if (!Physics.Raycast(bkTorqueCheckPos - lrTorqueCheckPosOffset, downVector, out hit,
					    controller.tankProps.groundCastDistanceTorque, groundingMask)) {
					torqueZVal --;
					torqueXVal ++;
				}
				else {
					onGround = true;
					groundNormal += 0.4f * hit.normal;
					numgNorms += 0.4f;
					numContactPoints += 1;
				}
				if (!Physics.Raycast(bkTorqueCheckPos + lrTorqueCheckPosOffset, downVector, out hit,
					    controller.tankProps.groundCastDistanceTorque, groundingMask)) {
					torqueXVal --;
					torqueZVal --;
				}
				else {
					onGround = true;
					groundNormal += 0.4f * hit.normal;
					numgNorms += 0.4f;
					numContactPoints += 1;
				}
			}
			else {
				onGround = true;
				groundNormal += 0.8f * hit.normal;
				numgNorms += 0.8f;
				numContactPoints += 2;
			}

			// Horizontal probes toward nearby walls add ±0.5 to the torque sums. The sign flips
			// when the hull's up.y is negative.
			if (!controller.upsideDown) {
				//recalibrate sides, front and back - left and right
				float orientation = tankRigidBody.transform.up.y >= 0 ? 1 : -1;
				if (Physics.Raycast(tankPosition, rightVector, castDist * 4,
					    groundingMask)) {
					torqueXVal += 0.5f * orientation;
				}

				if (Physics.Raycast(tankPosition, -rightVector, castDist * 4,
					    groundingMask)) {
					torqueXVal -= 0.5f * orientation;
				}
			
				//recalibrate front and back - this time critically applying torque Z

				if (Physics.Raycast(tankPosition, fwVector, castDist * 6,
					    groundingMask)) {
					torqueZVal -= 0.5f * orientation;
				}

				if (Physics.Raycast(tankPosition, -fwVector, castDist * 3,
					    groundingMask)) {
					torqueZVal += 0.5f * orientation;
				}
			}
			
			// Torque is applied only when the central ray missed. torqueZVal drives the local x
			// axis, and half of torqueXVal drives local z. Torque is scaled by torqueScaling after
			// a hit and quartered in turbo.
			if (wasTorqueChecked) {
				var tankLandedFactor = controller.wasJustHitByForce ? ImpulseParams.Singleton.torqueScaling : 1f;
				var torqueVal = new Vector3(torqueZVal, 0, 0.5f * torqueXVal) * controller.tankProps.torqueFactor * tankLandedFactor;
				if (_inTurboMode) {
					torqueVal *= 0.25f;
				}
				controller.tankProps.rigidBody.AddRelativeTorque(torqueVal, ForceMode.Force);
				
			}
			

			// Recon probes cast along world down rather than the hull's down, reaching 6 times
			// groundCastDistance. They try the centre, then the four corners, and stop at the
			// first valid hit. Each _IsValidRecon call rewrites the recon fields, so the last hit
			// examined decides them.
			var layerMask = LayerMask.GetMask("Recon");
			var reconSensibility = controller.tankProps.groundCastDistance * 6f;
			if (Physics.Raycast(tankPosition, Vector3.down, out hit, reconSensibility, layerMask )) {
				onReconValidSurface = _IsValidRecon(hit);
			}

			if (!onReconValidSurface && Physics.Raycast(fwTorqueCheckPos - lrTorqueCheckPosOffset , Vector3.down, out hit, reconSensibility, layerMask)) {
				onReconValidSurface = _IsValidRecon(hit);

			}
			if (!onReconValidSurface && Physics.Raycast(fwTorqueCheckPos + lrTorqueCheckPosOffset , Vector3.down, out hit, reconSensibility, layerMask )) {
				onReconValidSurface = _IsValidRecon(hit);
			}
			if (!onReconValidSurface && Physics.Raycast(bkTorqueCheckPos - lrTorqueCheckPosOffset , Vector3.down, out hit, reconSensibility, layerMask )) {
				onReconValidSurface = _IsValidRecon(hit);
			}
			if (!onReconValidSurface && Physics.Raycast(bkTorqueCheckPos + lrTorqueCheckPosOffset , Vector3.down, out hit, reconSensibility, layerMask )) {
				onReconValidSurface = _IsValidRecon(hit);
			}
			controller.onRecon = onReconValidSurface;
			
			if (onGround) {
				// A nearly level hull (down.y below -0.99) snaps the normal to world up. Otherwise
				// it is the weighted mean: a centre hit (0,1,0) plus a back-centre hit n gives (up
				// + 0.8n) / 1.8.
				groundNormal = downVector.y < -0.99f ? new Vector3(0f, 1f, 0f) : groundNormal / numgNorms;
				return;
			}
			//weird edge case
			else {
				
				// Fallback when no straight-down ray hit: diagonal rays run outward and down from
				// each corner, with back hits weighted more heavily. These do not add to
				// numContactPoints.
				if (Physics.Raycast(fwTorqueCheckPos - lrTorqueCheckPosOffset, downVector + fwVector - rightVector, out hit, controller.tankProps.groundCastDistance, groundingMask)) {
					onGround = true;
					groundNormal += 0.3f * hit.normal;
					numgNorms += 0.3f;
				}

				if (Physics.Raycast(fwTorqueCheckPos + lrTorqueCheckPosOffset, downVector + fwVector + rightVector, out hit, controller.tankProps.groundCastDistance, groundingMask)) {
					onGround = true;
					groundNormal += 0.3f * hit.normal;
					numgNorms += 0.3f;
				}

				if (Physics.Raycast(bkTorqueCheckPos - lrTorqueCheckPosOffset, downVector - fwVector - rightVector , out hit, controller.tankProps.groundCastDistance, groundingMask)) {
					onGround = true;
					groundNormal += 0.7f * hit.normal;
					numgNorms += 0.7f;
				}
				
				if (Physics.Raycast(bkTorqueCheckPos + lrTorqueCheckPosOffset, downVector - fwVector + rightVector , out hit, controller.tankProps.groundCastDistance, groundingMask)) {
					onGround = true;
					groundNormal += 0.7f * hit.normal;
					numgNorms += 0.7f;
				}

				if (onGround) {
					groundNormal = downVector.y < -0.99f ? new Vector3(0f, 1f, 0f) : groundNormal / numgNorms;
					return;
				}
				else {
					// Last fallback: a tighter square 0.25 ahead, 0.1 behind and 0.1 to each side.
					// If this also misses, onGround stays false and groundNormal stays zero.
					fwTorqueCheckPos = tankPosition + 0.25f *  fwVector;
					bkTorqueCheckPos = tankPosition - 0.1f * fwVector;
					lrTorqueCheckPosOffset = 0.1f *  rightVector;
				
					
					if (Physics.Raycast(fwTorqueCheckPos - lrTorqueCheckPosOffset, downVector, out hit, controller.tankProps.groundCastDistance, groundingMask)) {
						onGround = true;
						groundNormal += hit.normal;
						numgNorms++;
					}
					if (Physics.Raycast(fwTorqueCheckPos + lrTorqueCheckPosOffset, downVector, out hit, controller.tankProps.groundCastDistance, groundingMask)) {
						onGround = true;
						groundNormal += hit.normal;
						numgNorms++;
					}
					if (Physics.Raycast(bkTorqueCheckPos - lrTorqueCheckPosOffset, downVector, out hit, controller.tankProps.groundCastDistance, groundingMask)) {
						onGround = true;
						groundNormal += hit.normal;
						numgNorms++;
					}
					if (Physics.Raycast(bkTorqueCheckPos + lrTorqueCheckPosOffset, downVector, out hit, controller.tankProps.groundCastDistance, groundingMask)) {
						onGround = true;
						groundNormal += hit.normal;
						numgNorms++;
					}
					
					if (onGround) {
						groundNormal = downVector.y < -0.99f ? new Vector3(0f, 1f, 0f) : groundNormal / numgNorms;
						return;
					}
				}
				
			}
			
		}
	}
	
	void _GroundCheck() {
		// grounded, groundNormal and numContactPoints are written straight into the controller
		// through out parameters.
		_groundCheck(out controller.grounded, out controller.groundNormal, out controller.numContactPoints);

		controller.groundedTurning = controller.grounded;
		
		if (!controller.groundedTurning) {
			// groundedTurning uses a looser check, so the tank can still steer with only part of
			// the hull touching.
			_GroundCheckTurning(out controller.groundedTurning);
		}

		if (controller.groundedTurning) {
			// The cached value moves only on a reset, so slow drift that builds past 0.01 still
			// restarts the count. For example, 0.995 followed by 0.998 increments the timer.
			if (Mathf.Abs(controller.tankProps.rigidBody.transform.up.y - cachedSurfaceYVector) < 0.01) {
				flatSurfaceTimer++;
			}
			else {
				flatSurfaceTimer = 0;
				cachedSurfaceYVector = controller.tankProps.rigidBody.transform.up.y;
			}
		}
		else {
			flatSurfaceTimer = 0;cachedSurfaceYVector = controller.tankProps.rigidBody.transform.up.y;
		}
		
	}

	/// <summary>
	/// Each cast short-circuits at the first hit and uses groundMask and groundCastDistanceTurning.
	/// The ray pattern is the same as the fallbacks in _groundCheck but records no normals.
	/// </summary>
	void _GroundCheckTurning(out bool onGroundTurning) {
		
		onGroundTurning = false;

		var castDist = controller.tankProps.groundCastDistanceTurning;
		var tankRigidBody = controller.tankProps.rigidBody;

		var tankPosition = tankRigidBody.position;

		var tankRigidBodyTransform = tankRigidBody.transform;
		Vector3 downVector = -tankRigidBodyTransform.up;
		Vector3 fwVector = tankRigidBodyTransform.forward;
		Vector3 rightVector = tankRigidBodyTransform.right;
		var fwTorqueCheckPos = tankPosition + 1.2f * fwVector;
		var bkTorqueCheckPos = tankPosition - 0.5f * fwVector;
		var lrTorqueCheckPosOffset =  0.5f * rightVector;
		
		
		if (Physics.Raycast(tankPosition, downVector, castDist, groundMask)) {
			onGroundTurning = true;
		}
		else if (Physics.Raycast(fwTorqueCheckPos - lrTorqueCheckPosOffset, downVector + fwVector - rightVector, castDist, groundMask)) {
			onGroundTurning = true;
		}
		else if (Physics.Raycast(fwTorqueCheckPos + lrTorqueCheckPosOffset, downVector + fwVector + rightVector, castDist, groundMask)) {
			onGroundTurning = true;
		}
		else if (Physics.Raycast(bkTorqueCheckPos - lrTorqueCheckPosOffset, downVector - fwVector - rightVector , castDist, groundMask)) {
			onGroundTurning = true;
		}
		else if (Physics.Raycast(bkTorqueCheckPos + lrTorqueCheckPosOffset, downVector - fwVector + rightVector , castDist, groundMask)) {
			onGroundTurning = true;
		}
		else {
			fwTorqueCheckPos = tankPosition + 0.25f *  fwVector;
			bkTorqueCheckPos = tankPosition - 0.1f * fwVector;
			lrTorqueCheckPosOffset = 0.1f *  rightVector;
				
			if (Physics.Raycast(fwTorqueCheckPos - lrTorqueCheckPosOffset, downVector, castDist, groundMask)) {
				onGroundTurning = true;
			}
			else if (Physics.Raycast(fwTorqueCheckPos + lrTorqueCheckPosOffset, downVector, castDist, groundMask)) {
				onGroundTurning = true;
			}
			else if (Physics.Raycast(bkTorqueCheckPos - lrTorqueCheckPosOffset, downVector, castDist, groundMask)) {
				onGroundTurning = true;
			}
			
			else if (Physics.Raycast(bkTorqueCheckPos + lrTorqueCheckPosOffset, downVector, castDist, groundMask)) {
				onGroundTurning = true;
			}
		}
	}
	
	bool _InAir() {
		return !controller.grounded && !controller.groundedTurning;
	}

	void _ResetReconParams() {
		// Restores onReconBase from justEnteredCached and sets the id fields to the -1 sentinel
		// before any hit is examined.
		controller.onReconBase = controller.justEnteredCached;
		controller.onReconCapturable = -1;
		controller.onReconId = -1;
		controller.onReconWithoutGun = false;
	}
	
	/// <summary>
	/// Valid only for a layer 9 hit whose colour is neutral (0), allied, or above 4, and that is
	/// not being captured. Non-allied, non-base stations also set onReconCapturable.
	/// </summary>
	bool _IsValidRecon(RaycastHit hit) {
		_ResetReconParams();
		bool colorIdCheck = false;
		bool isNotBeingCaptured = true;

		var isRecon = hit.transform.gameObject.layer == 9;
		if (isRecon) {
			var baseCon = hit.transform.GetComponent<BaseConController>();
			var reconColorId = baseCon.colorId;

			controller.onReconColorId = reconColorId;
			
			var playerColorId = controller.config.color.colorId;
			
			var isAllyRecon = reconColorId == playerColorId;
			isNotBeingCaptured = !baseCon.isBeingCaptured;

			var reconId = hit.transform.GetSiblingIndex();
			controller.onReconId = reconId;

			if (reconColorId == 0 ||
			    isAllyRecon ||
			    reconColorId > 4) {
				colorIdCheck = true;
			}

			if (isAllyRecon) {

				controller.onReconBase = baseCon.baseStation;
				controller.onReconWithoutGun = !baseCon.gunActive;

			} else if (!baseCon.baseStation) {
				
				var ticksDelta = NetworkManager.Singleton.ServerTick - baseCon.lastCapturedTick;
				var resetCapturableBase = ticksDelta > GameParams.stationRecaptureTimerTicks;

				if (resetCapturableBase) {
					// Encodes capture state: the station's index once the recapture window has
					// passed, -3 while it is being captured, or -(ticksDelta+10) during the
					// window. For example, ticksDelta 25 gives -35. Any non-negative delta yields
					// -10 or less, which never collides with -1 or -3.
					controller.onReconCapturable = isNotBeingCaptured ? reconId : -3;
				}
				else {
					controller.onReconCapturable = -((int)ticksDelta + 10);
				}

			}
		}

		return isRecon && colorIdCheck && isNotBeingCaptured;
	}
	
	void _MovementHandler() {

		// Calling _Reset here refills the flip timer on every step the tank is drivable.
		_Reset();

		var movementAcceleration = Time.deltaTime * controller.tankProps.acceleration;
		var movementValue = Input.GetAxis("MovementJS");
		var turningValue = Input.GetAxis("TurningJS");

		// Unless raw input is enabled, a stick pushed more sideways than forward contributes no
		// throttle.
		if (!UserPrefs.Singleton.userOptions.ControllerRawInput && Mathf.Abs(turningValue) > Mathf.Abs(movementValue)) {
			movementValue = 0;
		}
			
		var forward = CustomInputManager.Singleton.GetKey(KeybindingActions.Forward);
		var reverse = CustomInputManager.Singleton.GetKey(KeybindingActions.Reverse);
		// The digital path runs for keys or near-full stick deflection. Throttle moves by
		// acceleration × deltaTime per step.
		if (Mathf.Abs(movementValue) > .9f || forward || reverse) {
			
			float dreadZoneCheckMSpeed = movementSpeed;
			if (movementValue > 0 || (forward && !_inDeadZone)) {
				movementSpeed += movementAcceleration;
			}

			if (movementValue < 0 || (reverse && !_inDeadZone)) {
				movementSpeed -= movementAcceleration;
			}

			// Clamps toward the sign the throttle had at the start of the step, so crossing zero
			// stops exactly at 0 and enters the dead zone. For example, 0.01 with reverse at a
			// 0.02 step gives -0.01, which clamps to 0. Reverse must then be released before the
			// throttle can go negative.
			if (UserPrefs.Singleton.userOptions.ThrottleZeroClamp) {
				if (dreadZoneCheckMSpeed > 0) {
					movementSpeed = Mathf.Clamp(movementSpeed, 0f, 1);
				}

				if (dreadZoneCheckMSpeed < 0) {
					movementSpeed = Mathf.Clamp(movementSpeed, -1f, 0);
				}

				if (movementSpeed == 0) {
					_inDeadZone = true;
				}
			}
			else {
				
				movementSpeed = Mathf.Clamp(movementSpeed, -1f, 1);
			}
			
		}
		else {
			// Past the dead zone, the stick moves throttle toward its deflection one step at a
			// time. StickyThrottle refuses to carry the throttle across zero.
			if (Mathf.Abs(movementValue) > UserPrefs.Singleton.userOptions.JoystickDeadZone) {
				if (movementValue > movementSpeed) {
					if (UserPrefs.Singleton.userOptions.StickyThrottle && movementSpeed < 0) {
						return;
					}
					movementSpeed += movementAcceleration;
				}

				if (movementValue < movementSpeed) {
					if (UserPrefs.Singleton.userOptions.StickyThrottle && movementSpeed > 0) {
						return;
					}
					movementSpeed -= movementAcceleration;
				}

				movementSpeed = Mathf.Clamp(movementSpeed, -1f, 1f);
			}
			else if (!UserPrefs.Singleton.userOptions.StickyThrottle &&Mathf.Abs(movementSpeed) > 0) {
				if (Mathf.Abs(movementSpeed) < movementAcceleration) {
					movementSpeed = 0;
				}
				else if (movementSpeed > 0) {
					movementSpeed -= movementAcceleration;
				}
				else if (movementSpeed < 0) {
					movementSpeed += movementAcceleration;
				}
			}
		}
	}

	void _Reset() {
		// Re-enables rockets once the tank has been grounded for more than 60 ticks after
		// _SetUpsideDownParams disabled them.
		if (controller.groundedTimer > 60) {
			controller.rocketsEnabled = true;
		}

		controller.usingThrusters = false;
		
		flippingThrustersTimer = GameParams.flippingThrustersTimer;
	}
	/// <summary>
	/// Thrusting cancels turbo, zeroes throttle and drag, and marks the tank airborne and off
	/// recon.
	/// </summary>
	void _RocketsHandler() {
		if (_inTurboMode) {
			if (turboRoutine != null) {
				StopCoroutine(turboRoutine);
			}

			_inTurboMode = false;
			controller.turboActive = false;
		}
		
		StopMovement();

		controller.tankSound.volume = 0f;
		controller.tankModules.DisableFlagHolder();
		_SetZeroDrag();

		controller.grounded = false;
		controller.groundedTurning = false;
		controller.onRecon = false;
		controller.onReconColorId = 0;

		controller.tankProps.rigidBody.angularVelocity = Vector3.zero;

		// eulerAngles lie between 0 and 360, so values above 270 are remapped to negative. For
		// example, 350 becomes -10, which gives a restoring torque of -4 × mass × -10, or +80 for
		// a mass of 2.
		var angularPitch = controller.tankProps.rigidBody.rotation.eulerAngles.x;
		if (angularPitch > 270) {
			angularPitch -= 360;
		}
		
		var angularRoll = controller.tankProps.rigidBody.rotation.eulerAngles.z;
		if (angularRoll > 270) {
			angularRoll -= 360;
		}
		
		// Lift, the restoring torque, sound and fuel burn apply only while the hull is upright.
		// Fuel burns at 0.1667 per second.
		if (controller.playerTank.transform.up.y > 0) {
			var angularResistance = -4 * controller.tankProps.rigidBody.mass;
			controller.tankProps.rigidBody.AddRelativeTorque(angularResistance * angularPitch, 0, angularResistance * angularRoll);
			controller.tankProps.rigidBody.AddForce(Vector3.up * Time.deltaTime / Time.fixedDeltaTime * controller.tankProps.rocketsForceLift,ForceMode.Acceleration);
			
			controller.playerSounds.rocketAudioSource.volume = 1;
			controller.usingThrusters = true;

			controller.tankModules.thrustersFuel -= Time.deltaTime * 0.1667f;
			
			
			controller.usedThrusters = true;
		} 
	}

	void _SetGroundParams() {
		
		// Grounded and not recently hit restores the default angular damping. Linear damping is
		// not restored here. Fully airborne zeroes all drag.
		if (controller.groundedTurning && !controller.wasJustHitByForce && !controller.wasJustHitByPhx) {
			controller.tankProps.rigidBody.angularDamping = controller.tankProps.defaultAngularDrag;
			controller.tankProps.rigidBody.maxAngularVelocity = controller.tankProps.defaultMaxAngularVelocity;
			
			return;
		}
		if (_InAir()) {
			_SetZeroDrag();
		}
	}

	void _SetTankSound() {
		if (controller.tankProps.rigidBody != null) {
			
			if (controller.tankSelector.currentTankId == 3) {
				// Pitch rises with speed. At tankVelocity 8 it is 0.7 + 8/4 = 2.7, and tank id 3
				// uses the steeper 3.3 divisor.
				controller.tankSound.pitch = 0.7f +  tankVelocity / 3.3f;
			}
			else {
				controller.tankSound.pitch = 0.7f +  tankVelocity / 4f;
			}
			
			controller.tankSound.volume = controller.tankProps.baseVolume + tankVelocity / controller.tankProps.volumeDampener;
		}
	}

	void _SetUpsideDownParams() {
		// Disabling rockets here keeps thrusters off until _Reset sees more than 60 grounded
		// ticks.
		controller.tankProps.rigidBody.maxAngularVelocity = 7f;
		controller.rocketsEnabled = false;
		StopMovement();
	}
	
	void _SetZeroDrag() {
		controller.tankProps.rigidBody.linearDamping = 0;
		controller.tankProps.rigidBody.angularDamping = 0;
		controller.tankProps.rigidBody.maxAngularVelocity = 10f;
		controller.tankProps.tankPhysics.dynamicFriction = 0;
	}

	float _SpeedModifiers(float movementSpeed) {
		var slopeBoost = 1f;
		// The boost applies when travel climbs the slope: nose up while moving forward, or nose
		// down while reversing. For example, forward.y 0.3 with a slopeBoost of 0.5 gives 1.15.
		if (controller.playerTank.transform.forward.y * movementSpeed > 0) {
			slopeBoost = 1 + controller.tankProps.slopeBoost * Mathf.Abs(controller.playerTank.transform.forward.y);
		}
		

		var batteryModifier = 1f;
		if (controller.playerPower.currentBattery <= 0) {
			batteryModifier *= 0.6f;
		}
		
		var backwardsModifier = 1f;
		if (movementSpeed < 0) {
			backwardsModifier = controller.tankProps.backwardsDrag;
		}

		var flagModifier = 1f;
		// A flag halves speed outside turbo. During turbo, only flag colour 5 is penalized, at
		// 0.4. All factors multiply together.
		if (controller.holdingFlagColorId > 0 && !_inTurboMode) {
			flagModifier *= 0.5f;
		}

		if (controller.holdingFlagColorId == 5 && _inTurboMode) {
			flagModifier *= 0.4f;
		}
		return slopeBoost * batteryModifier * backwardsModifier * flagModifier;
	}
	/// <summary>
	/// maxRate scales both the cap and the step. Above the cap in the current direction, the rate
	/// drops one step but never below the cap: with cap 1, rate 1.3 and step 0.2, it goes to 1.1
	/// and then holds. Past the cap in the opposite direction, the step is added unclamped.
	/// </summary>
	void _TurningClamped(float currentTurnIncrement, float currentTurningSpeed, float maxRate) {
		currentTurnIncrement *= maxRate;

		if (Mathf.Abs(turningRate) > maxRate * currentTurningSpeed) {
			if (turningRate > maxRate * currentTurningSpeed && _lastTurnDirection == 1) {
				var dampenedRate = turningRate - currentTurnIncrement;
				if (dampenedRate > maxRate * currentTurningSpeed) {
					turningRate = dampenedRate;
				} else return;
					
			} else if (turningRate < -maxRate * currentTurningSpeed && _lastTurnDirection == -1) {
				var dampenedRate = turningRate + currentTurnIncrement;
				if (dampenedRate < -maxRate * currentTurningSpeed) {
					turningRate = dampenedRate;
				} else return;
			}
			else {
				turningRate += currentTurnIncrement * _lastTurnDirection;
			}
		}
		else {
			if (turningRate * _lastTurnDirection >= 0) {
				turningRate += currentTurnIncrement * _lastTurnDirection;
			}
			else {
				turningRate += 2.5f * currentTurnIncrement * _lastTurnDirection;
			}

			var threshHold = maxRate * currentTurningSpeed;
			turningRate =  Mathf.Clamp(turningRate, -threshHold, threshHold);
			
		}
	}
	void _TurningHandler() {
		var turning = false;

		var joyStickValue = 0f;
		var joystickTurning = false;
		if (UserPrefs.Singleton.userOptions.JoystickTurning) {
			joyStickValue = Input.GetAxis("TurningJS");
			var movementValue = Input.GetAxis("MovementJS");
			if (!UserPrefs.Singleton.userOptions.ControllerRawInput && Mathf.Abs(movementValue) > Mathf.Abs(joyStickValue)) {
				joyStickValue = 0;
			}
			
			
			if (joyStickValue > UserPrefs.Singleton.userOptions.JoystickDeadZoneTurning) {
				_lastTurnDirection = 1;
				turning = true;
				joystickTurning = true;
			}
			if (joyStickValue < -UserPrefs.Singleton.userOptions.JoystickDeadZoneTurning) {
				_lastTurnDirection = -1;
				turning = true;
				joystickTurning = true;
			}

			// Raw input squares the deflection and keeps its sign, so 0.5 becomes 0.25 for finer
			// control. Otherwise any deflection past zero counts as full ±1.
			if (joyStickValue > 0) {
				if (UserPrefs.Singleton.userOptions.ControllerRawInput) {
					joyStickValue *= joyStickValue;
				}
				else {
					joyStickValue = 1;
				}
			}
			else if (joyStickValue < 0) {
				if (UserPrefs.Singleton.userOptions.ControllerRawInput) {
					joyStickValue = -1 * (joyStickValue * joyStickValue);
				}
				else {
					joyStickValue = -1;
				}
			}
			else {
				joyStickValue = 0;
			}
		}

		if (CustomInputManager.Singleton.GetKey(KeybindingActions.TurnRight)) {
			_lastTurnDirection = 1;
			turning = true;
		}

		// Keys override the stick's direction, and TurnLeft wins if both keys are held.
		if (CustomInputManager.Singleton.GetKey(KeybindingActions.TurnLeft)) {
			_lastTurnDirection = -1;
			turning = true;
		}

		var precisionTurning = CustomInputManager.Singleton.GetKey(KeybindingActions.Precision) && UserPrefs.Singleton.userOptions.PrecisionTurning;
		if (turning) {
			var currentTurningSpeed = controller.tankProps.turningSpeed;
			// Forward throttle raises the yaw cap by movementSpeed/10, so full throttle allows 1.1
			// times turningSpeed.
			if (movementSpeed > 0) {
				var currentThrottleCompensationFactor = movementSpeed / 10f + 1;
				currentTurningSpeed *= currentThrottleCompensationFactor;
			}
			
			var currentTurnIncrement = _GetTurnIncrement();
			if (precisionTurning) {
				_TurningClamped(currentTurnIncrement, currentTurningSpeed, 0.5f);
				return;
			} 
				
			// joystickTurning stays true even when a key is also held, so the stick's magnitude
			// then limits the rate.
			if (joystickTurning) {
				var factor = Mathf.Abs(joyStickValue);
				_TurningClamped(currentTurnIncrement, currentTurningSpeed, factor);
				return;
			}
			
			// Steering against the current yaw applies 2.5 times the step, so the tank reverses
			// direction faster than it builds up a turn.
			if (turningRate * _lastTurnDirection >= 0) {
				turningRate += currentTurnIncrement *  _lastTurnDirection;
			}
			else {
				turningRate += 2.5f * currentTurnIncrement *  _lastTurnDirection;
			}
			
			turningRate =  Mathf.Clamp(turningRate, -currentTurningSpeed, currentTurningSpeed);
		}
		else {
			// With no input, yaw decays by turningDecceleration × increment and snaps to 0 once it
			// is within one decrement, or once it falls below fixedDeltaTime.
			if (Mathf.Abs(turningRate) > Time.fixedDeltaTime) {
				
				var currentTurningSpeed = controller.tankProps.turningSpeed;
			
				if (movementSpeed > 0) {
					var currentThrottleCompensationFactor = movementSpeed / 10f + 1;
					currentTurningSpeed *= currentThrottleCompensationFactor;
				}

				var currentTurnIncrement = _GetTurnIncrement();
				var turningDecrement = controller.tankProps.turningDecceleration *  currentTurnIncrement;
				
				if (turningRate > 0)
				{
					if (turningRate < turningDecrement)
					{
						turningRate = 0;
					}
					else
					{
						turningRate -= turningDecrement;
					}
				}
				else if (-turningRate < turningDecrement)
				{
					turningRate = 0;
				}
				else
				{
					turningRate += turningDecrement;
				}
		
				turningRate =  Mathf.Clamp(turningRate, -currentTurningSpeed, currentTurningSpeed);
			}
			else {
				turningRate = 0;
			}
		}
	}

	bool _ValidFlippingMode() {
		return controller.upsideDown;
	}
	
	bool _ValidMovementMode() {
		// Excluding turbo means _MovementHandler does not run while TurboBoost is driving the
		// tank.
		return controller.grounded && controller.deactTimer <= 0 && !controller.upsideDown && !controller.inRecon && !_inTurboMode;
	}

	bool _ValidTurnMode() {
		var turboCheck = !_inTurboMode || controller.tankModules.turboSteering;
		return controller.groundedTurning && controller.deactTimer <= 0 && !controller.upsideDown && !controller.inRecon && turboCheck;
	}

	bool _ValidThrustersMode() {
		// thrustersTimer must exceed half the client tick rate before thrusters engage.
		return controller.tankModules.thrustersPacks > 0 && controller.rocketsEnabled && controller.thrustersTimer > NetworkManager.Singleton.clientTickRate / 2 &&
		       controller.tankModules.thrustersFuel > 0 &&
		       controller.playerTank.transform.up.y > 0 &&
		       !controller.typingInChat &&
		       !controller.inRecon && 
		       controller.deactTimer <= 0;
	}
	
	/// <summary>
	/// Public so other code can query it. Update does not check that fuel covers airBoostFuelUse
	/// before spending it.
	/// </summary>
	public bool ValidThurstersBoostMode() {
		return controller.tankModules.airBoosts > 0 && controller.tankModules.thrustersFuel > 0.5f && airBoostCoolDown < 0 &&
		       controller.deactTimer <= 0 ;
	}
	
	bool _ValidTurboMode() {
		return controller.tankModules.turboBoosts > 0 &&
		       controller.deactTimer <= 0 &&
		       !controller.typingInChat &&
		       controller.playerPower.currentBattery > 0 &&
		       controller.groundedTurning &&
		       (!controller.wasJustHitByForce || !ArenaPool.Singleton.IsImpulseWarsArena(controller.config.info.location)
		       );
	}

	#endregion

	#region External Methods
	
	public void Init() {
		_Reset();
	}
	/// <summary>
	/// Clears the local turbo flag but leaves controller.turboActive and any running coroutine
	/// alone.
	/// </summary>
	public void StopMovement() {
		moving = false;
		movementSpeed = 0f;
		turningRate = 0f;
		_inTurboMode = false;
	}

	/// <summary>
	/// An active event's multiplier takes precedence over the post-hit lockout. After a hit, with
	/// no event active, drive force is 0 until groundedTimer reaches throttleReactivationTicks.
	/// </summary>
	float _GetCurrentSpeed() {
		if (EventsController.Singleton.InEvent()) {
			return controller.tankProps.speed * EventsController.Singleton.currentEventParams[0];
		}
		if (controller.wasJustHitByForce && controller.groundedTimer < ImpulseParams.Singleton.throttleReactivationTicks) {
			return 0;
		}

		return controller.tankProps.speed;
	}
	

	/// <summary>
	/// Runs once per frame, so deltaTime/fixedDeltaTime scales the push to frame length: a 0.0167 s
	/// frame with a 0.02 s fixed step gives 0.833.
	/// </summary>
	IEnumerator TurboBoost() {
		if (_inTurboMode) {
			yield break;
		}
		
		controller.tankModules.turboBoosts--;
		InventoryUI.Singleton.UpdateConsumablesText();
		
		controller.turboActive = true;
		_inTurboMode = true;
		moving = false;
		movementSpeed = 1;
		turningRate = 0;

		var canKillThrottle = controller.tankSelector.currentTankId == 1;
		var forceDragMod = controller.tankProps.rigidBody.linearDamping / controller.tankProps.defaultDrag;
		var counter = 0f;
		
		// Turbo ends after 5 seconds, when the hull tips past horizontal, or on entering recon.
		// Tank id 1 can also end it by kill throttle or by being hit.
		while (counter < 5f && controller.playerTank.transform.up.y > 0 && !controller.inRecon) {
			counter += Time.deltaTime;
			
			
			
			_groundCheck(out controller.grounded, out controller.groundNormal, out controller.numContactPoints);

			// The drive force ignores movementSpeed and _SpeedModifiers. It needs more than one
			// ground contact and uses the damping ratio captured once at the start.
			if (controller.grounded && controller.numContactPoints > 1) {
				var forceToAdd = controller.playerTank.transform.forward * _GetCurrentSpeed() * Time.deltaTime / Time.fixedDeltaTime;
				controller.tankProps.rigidBody.AddForce(forceDragMod * forceToAdd ,ForceMode.Acceleration);
				if (controller.tankModules.turboSteering) {
					// With turbo steering, yaw is capped at ±0.1 degrees per step.
					if (turningRate > 0.1f) {
						turningRate = 0.1f;
					}
					else if (turningRate < -0.1f) {
						turningRate = -0.1f;
					}
				}
			}
			
			if (canKillThrottle && (controller.wasJustHitByForce || CustomInputManager.Singleton.GetKeyDown(KeybindingActions.KillThrottle))) {
				break;
			}
			yield return null;
		}
		controller.turboActive = false;
		// StopMovement clears _inTurboMode before the 1.5 second tail, so the tail only delays the
		// coroutine's end and blocks nothing.
		StopMovement();
		counter = 0f;
		while (counter < 1.5f) {
			counter += Time.deltaTime;
			yield return null;
		}
	}
	#endregion
}
