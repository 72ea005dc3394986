#pragma warning disable
using System.Collections.Generic;
using UnityEngine;
public class BaseConController : MonoBehaviour
{
    public int colorId; public bool isBeingCaptured; public bool baseStation; public bool gunActive; public uint lastCapturedTick;
    public void Destroyed() { } public void ManagedFixedUpdate() { } public void SetColor(ushort color) { } public void ToggleGunActive(bool active) { }
}
public class BaseFeedController : MonoBehaviour { public int baseColor; public void ManagedFixedUpdate() { } public void ToggleObjects(bool on) { } }
public class FlagManager : MonoBehaviour { public void AttachFlagToPlayer(ushort clientId) { } public void Reset() { } }
