/*
 * Drives the module indicators on the player HUD. Each Toggle method shows or hides one indicator
 * object, and each Color method recolors an indicator's sprite or text from serialized colors.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ModulesUI : MonoBehaviour
{
    private static ModulesUI _singleton;
    /// <summary>
    /// Keeps the first instance assigned. A later, different instance logs a message and has its
    /// ModulesUI component destroyed, leaving its GameObject in place.
    /// </summary>
    public static ModulesUI Singleton
    {
        get => _singleton;
        private set
        {
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"{nameof(ModulesUI)} instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    [Header("Modules")]
    public GameObject dampenerUI;
    public GameObject autoRepairUI;
    public GameObject feedDoubler;
    public GameObject feedSuppressor;

    [Header("Flag Holder Module")]
    public GameObject flagHolderUI;
    public Image flagHolderSprite;
    public Color flagHolderEnabled;
    public Color flagHolderDisabled;

    [Header("Smoke Module")]
    public GameObject decoySmokeUI;
    public Image decoySmokeSprite;
    public Color smokeEnabled;
    public Color smokeDisabled;

    [Header("Stealth Module")]
    public GameObject stealth;
    public TextMeshProUGUI stealthText;
    public Color stealthEnabled;
    public Color stealthPartial;
    public Color stealthDisabled;


    private Controller playerController;
    private ModulesController tankModules;

    private void Awake()
    {
        Singleton = this;
    }

    /// <summary>
    /// Runs on every enable. Decoy smoke visibility and color are not part of this reset and keep
    /// their last state.
    /// </summary>
    private void OnEnable()
    {
        ToggleAutoRepair(false);
        ToggleDampener(false);
        ToggleFeedDoubler(false);
        ToggleFeedSuppressor(false);
        ToggleFlagHolder(false);
        // ToggleFlagHolderColor(false) still applies the held-flag color, so the sprite can show a
        // flag color right after enable.
        ToggleFlagHolderColor(false);
        ToggleStealth(false);
    }

    private void Start()
    {
        // Cached here, so ToggleStealthColor needs Start to have run first.
        playerController = NetworkManager.Singleton.playerController;
        tankModules = playerController.tankModules;
    }

    public void ToggleDampener(bool toggle)
    {
        dampenerUI.SetActive(toggle);
    }

    public void ToggleDecoySmoke(bool toggle)
    {
        decoySmokeUI.SetActive(toggle);
    }

    public void ToggleDecoySmokeColor(bool toggle)
    {
        decoySmokeSprite.color = toggle ? smokeEnabled : smokeDisabled;
    }

    public void ToggleAutoRepair(bool toggle)
    {
        autoRepairUI.SetActive(toggle);
    }

    public void ToggleFeedDoubler(bool toggle)
    {
        feedDoubler.SetActive(toggle);
    }

    public void ToggleFeedSuppressor(bool toggle)
    {
        feedSuppressor.SetActive(toggle);
    }

    public void ToggleStealth(bool toggle)
    {
        stealth.SetActive(toggle);
    }

    /// <summary>
    /// When stealth is on, a 2D tank velocity below 1.25 shows stealthEnabled and 1.25 or more
    /// shows stealthPartial; for example, 1.0 shows enabled. When stealth is off, the text shows
    /// stealthDisabled.
    /// </summary>
    public void ToggleStealthColor(bool toggle)
    {
        stealthText.color = toggle ? (playerController.playerMovement.tankVelocity2D < 1.25f ? stealthEnabled : stealthPartial) : stealthDisabled;
    }

    public void ToggleFlagHolder(bool toggle)
    {
        flagHolderUI.SetActive(toggle);
    }

    /// <summary>
    /// holdingFlagColorId of 0 means no flag. A positive id is written after the base color, so it
    /// wins whichever way toggle is set.
    /// </summary>
    public void ToggleFlagHolderColor(bool toggle) {
        flagHolderSprite.color = toggle ? flagHolderEnabled : flagHolderDisabled;

        //override color if holding flag
        if(NetworkManager.Singleton.playerController.holdingFlagColorId > 0)
        {
            flagHolderSprite.color = ColorConversion.getRGBTankColor(NetworkManager.Singleton.playerController.holdingFlagColorId);
        }
    }

}
