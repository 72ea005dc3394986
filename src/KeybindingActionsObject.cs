/*
 * Holds a serializable set of key bindings: one public string per action, holding a Unity KeyCode
 * name and grouped by control area, plus a version string. The constructor fills every field with
 * a default layout, so a new object is already a complete binding set. The stored names take the
 * KeyCode.ToString() form, the same form the rebinding text box writes.
 */
using System;
using UnityEngine;

[Serializable]
public class KeybindingActionsObject
{
    public string Version; // to update when new fields added
	
	// Controls
	// Free Look
	public string AimUp; 
	public string AimDown;
	public string AimLeft;
	public string AimRight;
	public string Recenter;
	public string Precision;
	
	// Tank Control
	public string Forward;
	public string Reverse;
	public string TurnLeft;
	public string TurnRight;
	public string Thrusters;
	public string ThrustersBoost;
	public string Turbo;
	public string KillThrottle;
	public string FireMain;
	public string LancerToggle;
	public string PackMultiplierToggle;
	public string SwitchWeapon;
	
	// Weapons
	public string MissileBattery;
	public string MissileDeact;
	public string MissileFlash;
	public string MissileImpulse;
	public string MissilePhoenix;
	public string MissileScorpion;
	public string MineDeact;
	public string MineDetno;
	public string MineImpulse;
	public string MineProx;
	public string MineSweeper;
	
	// Turret control
	public string ShieldsForward;
	public string ShieldsRear;
	public string ShieldsEqualize;
	public string ShieldsToggle;
	
	// Communication
	public string ChatActivate;
	public string TeamChatActivate;
    public string StatsBoard;
	
	// Items
	public string CloakToggle;
	public string DecoySmokeToggle;
	public string DroneCall;
	public string FlagHolderToggle;
	public string MagnifierReset;
	public string MagnifierZoomIn;
	public string MagnifierZoomOut;
	public string NightVision;
	public string SpotEnemy;
	public string SpotFriendly;
	public string StationCapture;
	public string StationGun;
	public string StealthToggle;
	
	// Misc
	public string RadarSmaller;
	public string RadarLarger;
	public string RadarAutoTarget;
    public string RadarBotTarget;
    

    /// <summary>
    /// The int version is stored as text, so 3 becomes "3".
    /// </summary>
    public KeybindingActionsObject(int version)
    {
        Version = version.ToString();
        
        // Free Look
        AimUp = "W";
        AimDown = "S";
        AimLeft = "A";
        AimRight = "D";
        Recenter = "X";
        Precision = "LeftShift";
        
        // Tank Control
        Forward = "UpArrow";
        Reverse = "DownArrow";
        TurnLeft = "LeftArrow";
        TurnRight = "RightArrow";
        // Values such as Keypad1, Alpha5 and RightShift are KeyCode member names, not the
        // characters printed on the keys; Alpha5 is the 5 on the main number row.
        Thrusters = "Keypad1";
        ThrustersBoost = "RightShift";
        Turbo = "T";
        KillThrottle = "Keypad0";
        FireMain = "Space";
        LancerToggle = "K";
        PackMultiplierToggle = "Alpha5";
        SwitchWeapon = "Tab";
        
        // Weapons
        MissileBattery = "N";
        MissileDeact = "J";
        // MissileFlash and MineImpulse both default to I.
        MissileFlash = "I";
        MissileImpulse = "F";
        MissilePhoenix = "H";
        MissileScorpion = "Y";
        MineDeact = "U";
        MineDetno = "O";
        MineImpulse = "I";
        MineProx = "P";
        MineSweeper = "M";
        
        // Turret controls
        ShieldsForward = "Q";
        ShieldsRear = "E";
        ShieldsEqualize = "RightControl";
        ShieldsToggle = "RightAlt";
        
        // Communication
        ChatActivate = "Slash";
        TeamChatActivate = "Quote";
        StatsBoard = "F5";
        
        // Items
        CloakToggle = "Alpha2";
        DecoySmokeToggle = "Alpha8";
        DroneCall = "Alpha9";
        FlagHolderToggle = "Alpha3";
        // The magnifier zoom keys share KeypadPlus and KeypadMinus with the RadarLarger and
        // RadarSmaller defaults below.
        MagnifierReset = "KeypadMultiply";
        MagnifierZoomIn = "KeypadPlus";
        MagnifierZoomOut = "KeypadMinus";
        NightVision = "Alpha4";
        SpotEnemy = "Z";
        SpotFriendly = "C";
        StationCapture = "Alpha7";
        StationGun = "Alpha6";
        StealthToggle = "Alpha1";
        
        // Misc
        RadarSmaller = "KeypadMinus";
        RadarLarger = "KeypadPlus";
        RadarAutoTarget = "L";
        RadarBotTarget = "B";
    }
}
