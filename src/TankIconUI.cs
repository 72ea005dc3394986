/*
 * Singleton that drives the turret part of the tank icon: its colour for the pack multiplier, its
 * alpha for cloaking, and its rotation from the turret swivel.
 */
using UnityEngine;
using UnityEngine.UI;

public class TankIconUI : MonoBehaviour
{
    private static TankIconUI _singleton;
    public static TankIconUI Singleton
    {
        get => _singleton;
        private set
        {
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"TankIconUI instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    private void Awake()
    {
        Singleton = this;
    }

    public Transform tankIcon;
    public Image turretIcon;

    public Color packMultiplierOff;
    public Color packMultiplierOn;

    /// <summary>
    /// Replaces the whole colour, including alpha, so the cloaked alpha has to be set again with
    /// SetTurretAlpha afterwards.
    /// </summary>
    public void SetTurretColoring(bool packMultiplierEnabled)
    {
        turretIcon.color = packMultiplierEnabled ? packMultiplierOn : packMultiplierOff;
    }

    public void SetTurretAlpha(bool cloakEnabled)
    {
        Color temp = turretIcon.color;
        temp.a = cloakEnabled ? 0.2f : 1f;
        turretIcon.color = temp;
    }

    public void SetTurretAngle(float swivelX)
    {
        // The swivel is negated so that a positive swivel turns the icon clockwise about z.
        tankIcon.transform.eulerAngles = new Vector3(0, 0, -swivelX);
    }
}
