#pragma warning disable
using System.Collections.Generic;
using UnityEngine;
public class ReconTankSelector : MonoBehaviour { public int tankCounter; }
public class HealthBar : MonoBehaviour { public void SetMaxHealth(int v) { } public void SetHealth(int v) { } }
public class FeedBar : MonoBehaviour { public void SetFeed(float v) { } }
public class InventoryUI : MonoBehaviour { public static InventoryUI Singleton; public void SetInventoryText() { } public void UpdateConsumablesText() { } public void UpdateWeaponsText() { } }
public class StandardLoadOut : MonoBehaviour { public static StandardLoadOut Singleton; public void ResetColors() { } public void SetInventory(int id) { } }
public class TeamDataHandler : MonoBehaviour { public static TeamDataHandler Singleton; public int teamId; public bool onTeamScreen; public void SetDefaultTeamId(bool b) { } public void SetTeamId(int teamId) { } }
public class ThusterUI : MonoBehaviour { public static ThusterUI Singleton; public void SetThrustersUI() { } public void UpdateFuelAmount() { } }
public class ShotCounterUI : MonoBehaviour { public static ShotCounterUI Singleton; public void ToggleGameObjects(bool on) { } public void UpdateCounterText(int n) { } }
public class GetTeamData : MonoBehaviour { public static GetTeamData Singleton; public int currentGameMode; public void RequestTeamData(int gameMode) { } }
public class SpeedUI : MonoBehaviour { public static SpeedUI Singleton; public void SetSpeedUI(float speed) { } }
public class EnterGame : MonoBehaviour { public static EnterGame Singleton; public void SetColors() { } }
public class ReconUI : MonoBehaviour { public static ReconUI Singleton; public void ManagedUpdate() { } }
public class RespawnUI : MonoBehaviour { public static RespawnUI Singleton; public void ManagedUpdate() { } }
public class ScreenCaptureUI : MonoBehaviour { public static ScreenCaptureUI Singleton; public string currentBuild; }
public class LobbyTeamButtons : MonoBehaviour { public static LobbyTeamButtons Singleton; public void RefreshButtons() { } }
