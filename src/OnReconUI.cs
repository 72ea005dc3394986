/*
 * Drives the recon panel and its hot-swap indicators. SetOnRecon shows or hides the panel.
 * SetOnReconSqColor tints the recon text and, in the special mode, uses SetHotSwapper to show the
 * indicator for the current arena type. Reset hides all three indicators on wake, on disable and
 * whenever recon ends.
 */
using UnityEngine;
using TMPro;

public class OnReconUI : MonoBehaviour
{
    private static OnReconUI _singleton;
    public static OnReconUI Singleton
    {
        get => _singleton;

        private set
        {
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"OnReconUI instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    Controller controller;

    public GameObject onReconPanel;
    public TMP_Text onReconText;
    public Color colorOrange;
    bool checkHotSwapMode;
    bool validHotSwapMode;
    public GameObject hotSwapPhx;
    public GameObject hotSwapImpulse;
    public GameObject hotSwapLasers;

    private void Awake()
    {
        Singleton = this;

        Reset();
    }

    private void OnDisable()
    {
        Reset();
    }

    private void Start()
    {
        // The controller is looked up by path in Start, so SetOnReconSqColor(false) needs Start to
        // have run first.
        controller = GameObjectHelper.GetGameObjectFromPath<Controller>(Constants.PLAYER_CONTROLLER_PATH);
    }

    void Reset()
    {
        hotSwapPhx.SetActive(false);
        hotSwapImpulse.SetActive(false);
        hotSwapLasers.SetActive(false);
    }

    public void SetOnRecon(bool onRecon)
    {
        onReconPanel.SetActive(onRecon);

        if (!onRecon)
            Reset();
    }

    public void SetOnReconSqColor(bool onSpecialCon)
    {
        checkHotSwapMode = onSpecialCon;

        if (onSpecialCon)
        {
            onReconText.color = checkHotSwapMode ? colorOrange : Color.red;
            SetHotSwapper();
        }
        else
        {
            // The text is yellow while offReconTimer is under 1 or the recon mode is invalid, and
            // green otherwise.
            onReconText.color = controller.offReconTimer < 1 || !controller.ValidReconMode() ? Color.yellow : Color.green;
        }
    }

    public void SetHotSwapper()
    {
        // Each indicator follows its own ArenaPool flag, so every flag that is set shows its
        // indicator.
        hotSwapImpulse.SetActive(ArenaPool.Singleton.isImpulseWarsArena);
        hotSwapPhx.SetActive(ArenaPool.Singleton.isPhoenixWarsArena);
        hotSwapLasers.SetActive(ArenaPool.Singleton.isLaserWarsArena);
    }
}
