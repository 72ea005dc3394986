/*
 * Maps each game action to a Unity KeyCode, keeps that map in a JSON file under the player's
 * persistent data folder, and lets a settings screen with one text field per action edit it. Start
 * fills Keys from the file through Load, or through Reset when the file is missing or its version
 * differs from the version field. Read shows the saved key names as field placeholders. Save takes
 * each field's typed text, or else its placeholder, then writes the file, reloads Keys and
 * refreshes the placeholders. Other code asks about keys by action through GetKey, GetKeyDown and
 * GetKeyUp; the first two report nothing while NetworkManager's player controller says it is
 * typing in chat or in spec mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;

public class CustomInputManager : MonoBehaviour
{
    private static CustomInputManager _singleton;

    /// <summary>
    /// Action-to-key map read by the query methods. It is null until Start creates it, so a query
    /// made before Start throws. After that, an action missing from it reads as KeyCode.None or as
    /// not pressed. Load sets entries through the indexer, so reloading replaces values without
    /// adding duplicates.
    /// </summary>
    public Dictionary<KeybindingActions, KeyCode> Keys;

    /// <summary>
    /// Full path of the bindings file, built in Awake from Application.persistentDataPath plus
    /// "/controls.json". Start reads it, and Save overwrites it whole.
    /// </summary>
    private string ControlsPath;

    /// <summary>
    /// One field per action. Its placeholder shows the key name from savedKeys, written there by
    /// Read, and its text is what the user typed. Save uses the text when it names a key and the
    /// placeholder otherwise. Reset empties every text so the placeholders decide. Every field must
    /// be assigned, because Read, Save and Reset touch all of them without null checks.
    /// </summary>
    public TMP_InputField inputAimUp;

    public TMP_InputField inputAimDown;

    public TMP_InputField inputAimLeft;

    public TMP_InputField inputAimRight;

    public TMP_InputField inputRecenter;

    public TMP_InputField inputPrecision;

    public TMP_InputField inputForward;

    public TMP_InputField inputReverse;

    public TMP_InputField inputTurnLeft;

    public TMP_InputField inputTurnRight;

    public TMP_InputField inputThrusters;

    public TMP_InputField inputThrustersBoost;

    public TMP_InputField inputTurbo;

    public TMP_InputField inputKillThrottle;

    public TMP_InputField inputFireMain;

    public TMP_InputField inputLancerToggle;

    public TMP_InputField inputPackMultiplierToggle;

    public TMP_InputField inputSwitchWeapon;

    public TMP_InputField inputMissileBattery;

    public TMP_InputField inputMissileDeact;

    public TMP_InputField inputMissileFlash;

    public TMP_InputField inputMissileImpulse;

    public TMP_InputField inputMissilePhoenix;

    public TMP_InputField inputMissileScorpion;

    public TMP_InputField inputMineDeact;

    public TMP_InputField inputMineDetno;

    public TMP_InputField inputMineImpulse;

    public TMP_InputField inputMineProx;

    public TMP_InputField inputMineSweeper;

    public TMP_InputField inputShieldsForward;

    public TMP_InputField inputShieldsRear;

    public TMP_InputField inputShieldsEqualize;

    public TMP_InputField inputShieldsToggle;

    public TMP_InputField inputChatActivate;
    public TMP_InputField inputTeamChatActivate;

    public TMP_InputField inputStatsBoard;

    public TMP_InputField inputCloakToggle;

    public TMP_InputField inputDecoySmokeToggle;

    public TMP_InputField inputDroneCall;

    public TMP_InputField inputFlagHolderToggle;

    public TMP_InputField inputMagnifierReset;

    public TMP_InputField inputMagnifierZoomIn;

    public TMP_InputField inputMagnifierZoomOut;

    public TMP_InputField inputNightVision;

    public TMP_InputField inputSpotEnemy;

    public TMP_InputField inputSpotFriendly;

    public TMP_InputField inputStationCapture;

    public TMP_InputField inputStationGun;

    public TMP_InputField inputStealthToggle;

    public TMP_InputField inputRadarSmaller;

    public TMP_InputField inputRadarLarger;

    public TMP_InputField inputRadarAutoTarget;

    public TMP_InputField inputRadarBotTarget;

    /// <summary>
    /// Format number for the bindings file. A file whose Version string parses to this value is
    /// loaded. Any other value, or a missing Version, makes Start call Reset, which writes a new
    /// object built from this number. For example, with version 3 a file holding "3" loads and one
    /// holding "2" is replaced.
    /// </summary>
    public int version;

    /// <summary>
    /// Key names as strings, one field per action, in the shape written to and read from the JSON
    /// file. Read, Save and Load all go through it, and Read and Load need it to be non-null.
    /// </summary>
    public KeybindingActionsObject savedKeys;

    /// <summary>
    /// The first instance to run Awake becomes the shared one. A later instance that assigns itself
    /// has its component destroyed, while reassigning the same instance changes nothing. The getter
    /// returns null until some instance has woken.
    /// </summary>
    public static CustomInputManager Singleton {
        get
        {
            return _singleton;
        }
        private set
        {
            if (_singleton == null)
            {
                _singleton = value;
            }
            else if (_singleton != value)
            {
                Debug.Log($"{nameof(CustomInputManager)} instance already exists, destroying duplicate!");
                // Destroy on a component removes only this script, not its GameObject, and the
                // call returns, so the rest of the duplicate's Awake still runs.
                Destroy(value);
            }
        }
    }

    /// <summary>
    /// Runs before this object's Start, so Singleton and ControlsPath are set by the time Start
    /// reads the file.
    /// </summary>
    private void Awake()
    {
        Singleton = this;
        ControlsPath = Application.persistentDataPath + "/controls.json";
    }

    /// <summary>
    /// Picks the source of the bindings. An existing file with a matching Version is loaded as is.
    /// No file, a null Version or another version all go through Reset, which rewrites the file. If
    /// the file parses to null, none of these branches runs and Keys stays empty, so every action
    /// reads as unbound until Save or Reset.
    /// </summary>
    private void Start()
    {
        Keys = new Dictionary<KeybindingActions, KeyCode>();
        if (File.Exists(ControlsPath))
        {
            string json = File.ReadAllText(ControlsPath);
            savedKeys = JsonUtility.FromJson<KeybindingActionsObject>(json);
            if (savedKeys != null)
            {
                if(savedKeys.Version == null)
                {
                    Reset();
                }
                else if(int.Parse(savedKeys.Version) == version)
                {
                    Load();
                }
                else
                {
                    Reset();
                }
            }
        }
        else
        {
            Reset();
        }
    }

    /// <summary>
    /// Plain lookup with no input check, for showing or comparing bindings. An unbound action gives
    /// KeyCode.None rather than throwing.
    /// </summary>
    public KeyCode GetKeyForAction(KeybindingActions keybindingAction)
    {
        return Keys.ContainsKey(keybindingAction) ? Keys[keybindingAction] : KeyCode.None;
    }

    /// <summary>
    /// True only on the frame the bound key goes down, and only while the player controller says it
    /// is neither typing in chat nor in spec mode. An unbound action returns false without touching
    /// NetworkManager, so the controller only has to exist when a bound action is asked about.
    /// </summary>
    public bool GetKeyDown(KeybindingActions keybindingAction)
    {
        if (Keys.ContainsKey(keybindingAction))
        {
            bool typingInChat = NetworkManager.Singleton.playerController.typingInChat;
            bool inSpecMode = NetworkManager.Singleton.playerController.inSpecMode;
            if (!typingInChat && !inSpecMode)
            {
                return Input.GetKeyDown(Keys[keybindingAction]);
            }
        }
        return false;
    }

    /// <summary>
    /// Unlike GetKeyDown and GetKey, this is not gated by chat or spec mode, so a release is
    /// reported even while typing. The &amp;&amp; stops before Input for unbound actions.
    /// </summary>
    public bool GetKeyUp(KeybindingActions keybindingAction)
    {
        return Keys.ContainsKey(keybindingAction) && Input.GetKeyUp(Keys[keybindingAction]);
    }

    /// <summary>
    /// Same gating as GetKeyDown, but true on every frame the key is held.
    /// </summary>
    public bool GetKey(KeybindingActions keybindingAction)
    {
        if (Keys.ContainsKey(keybindingAction))
        {
            bool typingInChat = NetworkManager.Singleton.playerController.typingInChat;
            bool inSpecMode = NetworkManager.Singleton.playerController.inSpecMode;
            if (!typingInChat && !inSpecMode)
            {
                return Input.GetKey(Keys[keybindingAction]);
            }
        }
        return false;
    }

    /// <summary>
    /// The name must match a KeyCode member exactly, case included. Any other text, for example a
    /// name written into controls.json by hand, throws and stops loading partway.
    /// </summary>
    private KeyCode ParseStringToKeyCode(string input)
    {
        return (KeyCode)Enum.Parse(typeof(KeyCode), input);
    }

    /// <summary>
    /// Turns every savedKeys name into a KeyCode and stores it under its action. Called from Start
    /// and after each Save, so Keys always follows what was last loaded from or written to the
    /// file.
    /// </summary>
    private void Load()
    {
        Keys[KeybindingActions.AimUp] = ParseStringToKeyCode(savedKeys.AimUp);
        Keys[KeybindingActions.AimDown] = ParseStringToKeyCode(savedKeys.AimDown);
        Keys[KeybindingActions.AimLeft] = ParseStringToKeyCode(savedKeys.AimLeft);
        Keys[KeybindingActions.AimRight] = ParseStringToKeyCode(savedKeys.AimRight);
        Keys[KeybindingActions.Recenter] = ParseStringToKeyCode(savedKeys.Recenter);
        Keys[KeybindingActions.Precision] = ParseStringToKeyCode(savedKeys.Precision);
        Keys[KeybindingActions.Forward] = ParseStringToKeyCode(savedKeys.Forward);
        Keys[KeybindingActions.Reverse] = ParseStringToKeyCode(savedKeys.Reverse);
        Keys[KeybindingActions.TurnLeft] = ParseStringToKeyCode(savedKeys.TurnLeft);
        Keys[KeybindingActions.TurnRight] = ParseStringToKeyCode(savedKeys.TurnRight);
        Keys[KeybindingActions.Thrusters] = ParseStringToKeyCode(savedKeys.Thrusters);
        Keys[KeybindingActions.ThrustersBoost] = ParseStringToKeyCode(savedKeys.ThrustersBoost);
        Keys[KeybindingActions.Turbo] = ParseStringToKeyCode(savedKeys.Turbo);
        Keys[KeybindingActions.KillThrottle] = ParseStringToKeyCode(savedKeys.KillThrottle);
        Keys[KeybindingActions.FireMain] = ParseStringToKeyCode(savedKeys.FireMain);
        Keys[KeybindingActions.LancerToggle] = ParseStringToKeyCode(savedKeys.LancerToggle);
        Keys[KeybindingActions.PackMultiplierToggle] = ParseStringToKeyCode(savedKeys.PackMultiplierToggle);
        Keys[KeybindingActions.SwitchWeapon] = ParseStringToKeyCode(savedKeys.SwitchWeapon);
        Keys[KeybindingActions.MissileBattery] = ParseStringToKeyCode(savedKeys.MissileBattery);
        Keys[KeybindingActions.MissileDeact] = ParseStringToKeyCode(savedKeys.MissileDeact);
        Keys[KeybindingActions.MissileFlash] = ParseStringToKeyCode(savedKeys.MissileFlash);
        Keys[KeybindingActions.MissileImpulse] = ParseStringToKeyCode(savedKeys.MissileImpulse);
        Keys[KeybindingActions.MissilePhoenix] = ParseStringToKeyCode(savedKeys.MissilePhoenix);
        Keys[KeybindingActions.MissileScorpion] = ParseStringToKeyCode(savedKeys.MissileScorpion);
        Keys[KeybindingActions.MineDeact] = ParseStringToKeyCode(savedKeys.MineDeact);
        Keys[KeybindingActions.MineDetno] = ParseStringToKeyCode(savedKeys.MineDetno);
        Keys[KeybindingActions.MineImpulse] = ParseStringToKeyCode(savedKeys.MineImpulse);
        Keys[KeybindingActions.MineProx] = ParseStringToKeyCode(savedKeys.MineProx);
        Keys[KeybindingActions.MineSweeper] = ParseStringToKeyCode(savedKeys.MineSweeper);
        Keys[KeybindingActions.ShieldsForward] = ParseStringToKeyCode(savedKeys.ShieldsForward);
        Keys[KeybindingActions.ShieldsRear] = ParseStringToKeyCode(savedKeys.ShieldsRear);
        Keys[KeybindingActions.ShieldsEqualize] = ParseStringToKeyCode(savedKeys.ShieldsEqualize);
        Keys[KeybindingActions.ShieldsToggle] = ParseStringToKeyCode(savedKeys.ShieldsToggle);
        Keys[KeybindingActions.ChatActivate] = ParseStringToKeyCode(savedKeys.ChatActivate);
        Keys[KeybindingActions.TeamChatActivate] = ParseStringToKeyCode(savedKeys.TeamChatActivate);
        Keys[KeybindingActions.StatsBoard] = ParseStringToKeyCode(savedKeys.StatsBoard);
        Keys[KeybindingActions.CloakToggle] = ParseStringToKeyCode(savedKeys.CloakToggle);
        Keys[KeybindingActions.DecoySmokeToggle] = ParseStringToKeyCode(savedKeys.DecoySmokeToggle);
        Keys[KeybindingActions.DroneCall] = ParseStringToKeyCode(savedKeys.DroneCall);
        Keys[KeybindingActions.FlagHolderToggle] = ParseStringToKeyCode(savedKeys.FlagHolderToggle);
        Keys[KeybindingActions.MagnifierReset] = ParseStringToKeyCode(savedKeys.MagnifierReset);
        Keys[KeybindingActions.MagnifierZoomIn] = ParseStringToKeyCode(savedKeys.MagnifierZoomIn);
        Keys[KeybindingActions.MagnifierZoomOut] = ParseStringToKeyCode(savedKeys.MagnifierZoomOut);
        Keys[KeybindingActions.NightVision] = ParseStringToKeyCode(savedKeys.NightVision);
        Keys[KeybindingActions.SpotEnemy] = ParseStringToKeyCode(savedKeys.SpotEnemy);
        Keys[KeybindingActions.SpotFriendly] = ParseStringToKeyCode(savedKeys.SpotFriendly);
        Keys[KeybindingActions.StationCapture] = ParseStringToKeyCode(savedKeys.StationCapture);
        Keys[KeybindingActions.StationGun] = ParseStringToKeyCode(savedKeys.StationGun);
        Keys[KeybindingActions.StealthToggle] = ParseStringToKeyCode(savedKeys.StealthToggle);
        Keys[KeybindingActions.RadarSmaller] = ParseStringToKeyCode(savedKeys.RadarSmaller);
        Keys[KeybindingActions.RadarLarger] = ParseStringToKeyCode(savedKeys.RadarLarger);
        Keys[KeybindingActions.RadarAutoTarget] = ParseStringToKeyCode(savedKeys.RadarAutoTarget);
        Keys[KeybindingActions.RadarBotTarget] = ParseStringToKeyCode(savedKeys.RadarBotTarget);
    }

    /// <summary>
    /// An empty field means "keep the shown value": the placeholder holds the current or default
    /// binding, so the user only types over keys they change. A name that is no key keeps it too,
    /// and one typed in another case is saved as the key's own name.
    /// </summary>
    private string GetKeyStringFromInputField(TMP_InputField inputField)
    {
        // Enum.TryParse with ignoreCase true accepts any casing, so "space" becomes "Space". It
        // also accepts plain numbers, which is why IsDefined follows. A number such as 100000
        // parses but names no member, so the placeholder is used instead. A number equal to a
        // member is saved as that member's name.
        if(inputField.text == "" || !Enum.TryParse(inputField.text, true, out KeyCode keyCode) || !Enum.IsDefined(typeof(KeyCode), keyCode))
        {
            // The placeholder text is returned unchecked. Whatever Read last put there, or the
            // scene's own placeholder text if Read never ran, goes into the file.
            return inputField.placeholder.GetComponent<TMP_Text>().text;
        }
        return keyCode.ToString();
    }
    
    /// <summary>
    /// Copies each savedKeys name into its field's placeholder and leaves typed text alone.
    /// TextMeshPro shows the placeholder only while a field is empty, so a field with leftover text
    /// keeps showing that text. Called by Save and Reset here, and by the binding panel each time
    /// it is enabled.
    /// </summary>
    public void Read()
    {
        inputAimUp.placeholder.GetComponent<TMP_Text>().text = savedKeys.AimUp;
        inputAimDown.placeholder.GetComponent<TMP_Text>().text = savedKeys.AimDown;
        inputAimLeft.placeholder.GetComponent<TMP_Text>().text = savedKeys.AimLeft;
        inputAimRight.placeholder.GetComponent<TMP_Text>().text = savedKeys.AimRight;
        inputRecenter.placeholder.GetComponent<TMP_Text>().text = savedKeys.Recenter;
        inputPrecision.placeholder.GetComponent<TMP_Text>().text = savedKeys.Precision;
        inputForward.placeholder.GetComponent<TMP_Text>().text = savedKeys.Forward;
        inputReverse.placeholder.GetComponent<TMP_Text>().text = savedKeys.Reverse;
        inputTurnLeft.placeholder.GetComponent<TMP_Text>().text = savedKeys.TurnLeft;
        inputTurnRight.placeholder.GetComponent<TMP_Text>().text = savedKeys.TurnRight;
        inputThrusters.placeholder.GetComponent<TMP_Text>().text = savedKeys.Thrusters;
        inputThrustersBoost.placeholder.GetComponent<TMP_Text>().text = savedKeys.ThrustersBoost;
        inputTurbo.placeholder.GetComponent<TMP_Text>().text = savedKeys.Turbo;
        inputKillThrottle.placeholder.GetComponent<TMP_Text>().text = savedKeys.KillThrottle;
        inputFireMain.placeholder.GetComponent<TMP_Text>().text = savedKeys.FireMain;
        inputLancerToggle.placeholder.GetComponent<TMP_Text>().text = savedKeys.LancerToggle;
        inputPackMultiplierToggle.placeholder.GetComponent<TMP_Text>().text = savedKeys.PackMultiplierToggle;
        inputSwitchWeapon.placeholder.GetComponent<TMP_Text>().text = savedKeys.SwitchWeapon;
        inputMissileBattery.placeholder.GetComponent<TMP_Text>().text = savedKeys.MissileBattery;
        inputMissileDeact.placeholder.GetComponent<TMP_Text>().text = savedKeys.MissileDeact;
        inputMissileFlash.placeholder.GetComponent<TMP_Text>().text = savedKeys.MissileFlash;
        inputMissileImpulse.placeholder.GetComponent<TMP_Text>().text = savedKeys.MissileImpulse;
        inputMissilePhoenix.placeholder.GetComponent<TMP_Text>().text = savedKeys.MissilePhoenix;
        inputMissileScorpion.placeholder.GetComponent<TMP_Text>().text = savedKeys.MissileScorpion;
        inputMineDeact.placeholder.GetComponent<TMP_Text>().text = savedKeys.MineDeact;
        inputMineDetno.placeholder.GetComponent<TMP_Text>().text = savedKeys.MineDetno;
        inputMineImpulse.placeholder.GetComponent<TMP_Text>().text = savedKeys.MineImpulse;
        inputMineProx.placeholder.GetComponent<TMP_Text>().text = savedKeys.MineProx;
        inputMineSweeper.placeholder.GetComponent<TMP_Text>().text = savedKeys.MineSweeper;
        inputShieldsForward.placeholder.GetComponent<TMP_Text>().text = savedKeys.ShieldsForward;
        inputShieldsRear.placeholder.GetComponent<TMP_Text>().text = savedKeys.ShieldsRear;
        inputShieldsEqualize.placeholder.GetComponent<TMP_Text>().text = savedKeys.ShieldsEqualize;
        inputShieldsToggle.placeholder.GetComponent<TMP_Text>().text = savedKeys.ShieldsToggle;
        inputChatActivate.placeholder.GetComponent<TMP_Text>().text = savedKeys.ChatActivate;
        inputTeamChatActivate.placeholder.GetComponent<TMP_Text>().text = savedKeys.TeamChatActivate;
        inputStatsBoard.placeholder.GetComponent<TMP_Text>().text = savedKeys.StatsBoard;
        inputCloakToggle.placeholder.GetComponent<TMP_Text>().text = savedKeys.CloakToggle;
        inputDecoySmokeToggle.placeholder.GetComponent<TMP_Text>().text = savedKeys.DecoySmokeToggle;
        inputDroneCall.placeholder.GetComponent<TMP_Text>().text = savedKeys.DroneCall;
        inputFlagHolderToggle.placeholder.GetComponent<TMP_Text>().text = savedKeys.FlagHolderToggle;
        inputMagnifierReset.placeholder.GetComponent<TMP_Text>().text = savedKeys.MagnifierReset;
        inputMagnifierZoomIn.placeholder.GetComponent<TMP_Text>().text = savedKeys.MagnifierZoomIn;
        inputMagnifierZoomOut.placeholder.GetComponent<TMP_Text>().text = savedKeys.MagnifierZoomOut;
        inputNightVision.placeholder.GetComponent<TMP_Text>().text = savedKeys.NightVision;
        inputSpotEnemy.placeholder.GetComponent<TMP_Text>().text = savedKeys.SpotEnemy;
        inputSpotFriendly.placeholder.GetComponent<TMP_Text>().text = savedKeys.SpotFriendly;
        inputStationCapture.placeholder.GetComponent<TMP_Text>().text = savedKeys.StationCapture;
        inputStationGun.placeholder.GetComponent<TMP_Text>().text = savedKeys.StationGun;
        inputStealthToggle.placeholder.GetComponent<TMP_Text>().text = savedKeys.StealthToggle;
        inputRadarSmaller.placeholder.GetComponent<TMP_Text>().text = savedKeys.RadarSmaller;
        inputRadarLarger.placeholder.GetComponent<TMP_Text>().text = savedKeys.RadarLarger;
        inputRadarAutoTarget.placeholder.GetComponent<TMP_Text>().text = savedKeys.RadarAutoTarget;
        inputRadarBotTarget.placeholder.GetComponent<TMP_Text>().text = savedKeys.RadarBotTarget;
    }

    /// <summary>
    /// The order matters. Fields are gathered, then written to disk, then parsed into Keys, then
    /// shown again. A bad key name in a placeholder only throws at Load, after the file is already
    /// written, so it fails again on the next start.
    /// </summary>
    public void Save()
    {
        // Built from the current version number. Each action field set below replaces whatever the
        // constructor put there.
        savedKeys = new KeybindingActionsObject(version);
        savedKeys.AimUp = GetKeyStringFromInputField(inputAimUp);
        savedKeys.AimDown = GetKeyStringFromInputField(inputAimDown);
        savedKeys.AimLeft = GetKeyStringFromInputField(inputAimLeft);
        savedKeys.AimRight = GetKeyStringFromInputField(inputAimRight);
        savedKeys.Recenter = GetKeyStringFromInputField(inputRecenter);
        savedKeys.Precision = GetKeyStringFromInputField(inputPrecision);
        savedKeys.Forward = GetKeyStringFromInputField(inputForward);
        savedKeys.Reverse = GetKeyStringFromInputField(inputReverse);
        savedKeys.TurnLeft = GetKeyStringFromInputField(inputTurnLeft);
        savedKeys.TurnRight = GetKeyStringFromInputField(inputTurnRight);
        savedKeys.Thrusters = GetKeyStringFromInputField(inputThrusters);
        savedKeys.ThrustersBoost = GetKeyStringFromInputField(inputThrustersBoost);
        savedKeys.Turbo = GetKeyStringFromInputField(inputTurbo);
        savedKeys.KillThrottle = GetKeyStringFromInputField(inputKillThrottle);
        savedKeys.FireMain = GetKeyStringFromInputField(inputFireMain);
        savedKeys.LancerToggle = GetKeyStringFromInputField(inputLancerToggle);
        savedKeys.PackMultiplierToggle = GetKeyStringFromInputField(inputPackMultiplierToggle);
        savedKeys.SwitchWeapon = GetKeyStringFromInputField(inputSwitchWeapon);
        savedKeys.MissileBattery = GetKeyStringFromInputField(inputMissileBattery);
        savedKeys.MissileDeact = GetKeyStringFromInputField(inputMissileDeact);
        savedKeys.MissileFlash = GetKeyStringFromInputField(inputMissileFlash);
        savedKeys.MissileImpulse = GetKeyStringFromInputField(inputMissileImpulse);
        savedKeys.MissilePhoenix = GetKeyStringFromInputField(inputMissilePhoenix);
        savedKeys.MissileScorpion = GetKeyStringFromInputField(inputMissileScorpion);
        savedKeys.MineDeact = GetKeyStringFromInputField(inputMineDeact);
        savedKeys.MineDetno = GetKeyStringFromInputField(inputMineDetno);
        savedKeys.MineImpulse = GetKeyStringFromInputField(inputMineImpulse);
        savedKeys.MineProx = GetKeyStringFromInputField(inputMineProx);
        savedKeys.MineSweeper = GetKeyStringFromInputField(inputMineSweeper);
        savedKeys.ShieldsForward = GetKeyStringFromInputField(inputShieldsForward);
        savedKeys.ShieldsRear = GetKeyStringFromInputField(inputShieldsRear);
        savedKeys.ShieldsEqualize = GetKeyStringFromInputField(inputShieldsEqualize);
        savedKeys.ShieldsToggle = GetKeyStringFromInputField(inputShieldsToggle);
        savedKeys.ChatActivate = GetKeyStringFromInputField(inputChatActivate);
        savedKeys.TeamChatActivate = GetKeyStringFromInputField(inputTeamChatActivate);
        savedKeys.StatsBoard = GetKeyStringFromInputField(inputStatsBoard);
        savedKeys.CloakToggle = GetKeyStringFromInputField(inputCloakToggle);
        savedKeys.DecoySmokeToggle = GetKeyStringFromInputField(inputDecoySmokeToggle);
        savedKeys.DroneCall = GetKeyStringFromInputField(inputDroneCall);
        savedKeys.FlagHolderToggle = GetKeyStringFromInputField(inputFlagHolderToggle);
        savedKeys.MagnifierReset = GetKeyStringFromInputField(inputMagnifierReset);
        savedKeys.MagnifierZoomIn = GetKeyStringFromInputField(inputMagnifierZoomIn);
        savedKeys.MagnifierZoomOut = GetKeyStringFromInputField(inputMagnifierZoomOut);
        savedKeys.NightVision = GetKeyStringFromInputField(inputNightVision);
        savedKeys.SpotEnemy = GetKeyStringFromInputField(inputSpotEnemy);
        savedKeys.SpotFriendly = GetKeyStringFromInputField(inputSpotFriendly);
        savedKeys.StationCapture = GetKeyStringFromInputField(inputStationCapture);
        savedKeys.StationGun = GetKeyStringFromInputField(inputStationGun);
        savedKeys.StealthToggle = GetKeyStringFromInputField(inputStealthToggle);
        savedKeys.RadarSmaller = GetKeyStringFromInputField(inputRadarSmaller);
        savedKeys.RadarLarger = GetKeyStringFromInputField(inputRadarLarger);
        savedKeys.RadarAutoTarget = GetKeyStringFromInputField(inputRadarAutoTarget);
        savedKeys.RadarBotTarget = GetKeyStringFromInputField(inputRadarBotTarget);
        // WriteAllText replaces any earlier file, so the whole set is written each time, not just
        // the changed keys.
        string contents = JsonUtility.ToJson(savedKeys);
        File.WriteAllText(ControlsPath, contents);
        Load();
        // Typed text stays in the fields afterwards, since neither Load nor Read clears it.
        Read();
    }

    /// <summary>
    /// Holds the savedKeys in place before a Reset, so Reset(false) can put it back after showing
    /// the new values.
    /// </summary>
    private KeybindingActionsObject savedKeysCache;

    /// <summary>
    /// Clears every field and loads a new savedKeys into the placeholders. With overwrite true, the
    /// default and what Start uses, the new values are saved: every field is empty, so Save takes
    /// each placeholder, and the file, Keys and placeholders all end up matching the new object.
    /// With overwrite false, nothing is written and Keys is untouched. The placeholders show the
    /// new values while savedKeys returns to the cached one, so a later Save stores the new values
    /// for any field left empty.
    /// </summary>
    public void Reset(bool overwrite = true)
    {
        savedKeysCache = savedKeys;
        savedKeys = new KeybindingActionsObject(version);
        // Emptying the texts makes each field show its placeholder and makes Save fall back to it.
        inputAimUp.text = "";
        inputAimDown.text = "";
        inputAimLeft.text = "";
        inputAimRight.text = "";
        inputRecenter.text = "";
        inputPrecision.text = "";
        inputForward.text = "";
        inputReverse.text = "";
        inputTurnLeft.text = "";
        inputTurnRight.text = "";
        inputThrusters.text = "";
        inputThrustersBoost.text = "";
        inputTurbo.text = "";
        inputKillThrottle.text = "";
        inputFireMain.text = "";
        inputLancerToggle.text = "";
        inputPackMultiplierToggle.text = "";
        inputSwitchWeapon.text = "";
        inputMissileBattery.text = "";
        inputMissileDeact.text = "";
        inputMissileFlash.text = "";
        inputMissileImpulse.text = "";
        inputMissilePhoenix.text = "";
        inputMissileScorpion.text = "";
        inputMineDeact.text = "";
        inputMineDetno.text = "";
        inputMineImpulse.text = "";
        inputMineProx.text = "";
        inputMineSweeper.text = "";
        inputShieldsForward.text = "";
        inputShieldsRear.text = "";
        inputShieldsEqualize.text = "";
        inputShieldsToggle.text = "";
        inputChatActivate.text = "";
        inputTeamChatActivate.text = "";
        inputStatsBoard.text = "";
        inputCloakToggle.text = "";
        inputDecoySmokeToggle.text = "";
        inputDroneCall.text = "";
        inputFlagHolderToggle.text = "";
        inputMagnifierReset.text = "";
        inputMagnifierZoomIn.text = "";
        inputMagnifierZoomOut.text = "";
        inputNightVision.text = "";
        inputSpotEnemy.text = "";
        inputSpotFriendly.text = "";
        inputStationCapture.text = "";
        inputStationGun.text = "";
        inputStealthToggle.text = "";
        inputRadarSmaller.text = "";
        inputRadarLarger.text = "";
        inputRadarAutoTarget.text = "";
        inputRadarBotTarget.text = "";
        if (overwrite)
        {
            // The fields show the defaults first, as Save falls back to their placeholders.
            Read();
            Save();
        }
        else
        {
            Read();
            savedKeys = savedKeysCache;        
        }
    }
}
