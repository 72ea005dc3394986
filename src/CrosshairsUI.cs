/*
 * Switches the active crosshair child to the one matching the loaded weapon's pool index, and
 * exposes that crosshair's Image and optional label to other code.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CrosshairsUI : MonoBehaviour
{
    // make singleton
    static CrosshairsUI _singleton;
    public static CrosshairsUI Singleton
    {
        get => _singleton;
        private set
        {
            if (_singleton == null)
            {
                _singleton = value;
            }
            else  if (_singleton != value)
            {
                Debug.Log($"{nameof(CrosshairsUI)} instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }
    
    /// <summary>
    /// Built in Awake in hierarchy order, so child i is the crosshair for index i.
    /// </summary>
    [SerializeField] List<GameObject> crosshairs;
    [Header("References")]
    public Image crosshairImage;
    public TMP_Text crosshairImageLabel;
    [SerializeField] int currentWeaponId;

    void Awake()
    {
        Singleton = this;

        crosshairs = new List<GameObject>();
        foreach (Transform child in transform)
            crosshairs.Add(child.gameObject);
    }

    void OnEnable()
    {
        ActivateNewCrosshair();
    }

    public void ActivateNewCrosshair()
    {
        // Hides the previous crosshair first. currentWeaponId starts at 0, so the first call hides
        // child 0 before it chooses.
        transform.GetChild(currentWeaponId).gameObject.SetActive(false);

        //if equipped weapons > 0, set crosshairId, else set to default
        const int defaultWeaponId = 0;
        // With no equipped weapons, the default child 0 is used; otherwise the loaded weapon's
        // pool index is used, and it must be a valid child index.
        currentWeaponId = NetworkManager.Singleton.playerController.tankModules.equippedWeaponIds.Count > 0 
            ? NetworkManager.Singleton.playerController.playerWeapons.currentLoadedWeaponPoolIndex 
            : defaultWeaponId;
        
        transform.GetChild(currentWeaponId).gameObject.SetActive(true);
        crosshairImage = crosshairs[currentWeaponId].GetComponent<Image>();

        bool childrenExist = crosshairImage.transform.childCount > 0;
        // The label is the first child's TMP_Text, or null when the crosshair has no children, so
        // callers must check it.
        crosshairImageLabel = childrenExist ? crosshairImage.transform.GetChild(0).GetComponent<TMP_Text>() : null;
    }
}
