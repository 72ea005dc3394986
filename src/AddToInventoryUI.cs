/*
 * Adds and removes tank modules from the local player's inventory when inventory buttons are
 * clicked. A left double-click adds the module named by the clicked object. A right double-click
 * removes it, but only when _Interactable allows removal for this slot. AddToInventory and
 * RemoveFromInventory are separate entry points that take a sender object. When the user's
 * AutoAddPackMulti option is on, adding PackI, PackII or PackIV Laser also adds a Pack Multiplier.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;


/// <summary>
/// Handles actions of the Description button
/// </summary>
public class AddToInventoryUI : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Seconds within which a second click on the same button counts as a double-click.
    /// </summary>
    float interval = 0.4f;
    float lastLeftClick;
    float lastRightClick;

    /// <summary>
    /// Outside laser-wars arenas removal is always allowed. In one, it is allowed only when this
    /// object's parent is past sibling index 5, so index 6 passes and index 5 fails.
    /// </summary>
    private bool _Interactable()
    {
        int loc = NetworkManager.Singleton.playerController.config.info.location;
        bool interactable = !ArenaPool.Singleton.IsLaserWarsArena(loc);
        if (!interactable)
        {
            // loadouts are AFTER pickups by design
            interactable = base.transform.parent.transform.GetSiblingIndex() > 5;
        }
        return interactable;
    }

    public void AddToInventory(GameObject sender)
    {
        // The module key is the sender's GameObject name, not its label text.
        NetworkManager.Singleton.playerController.tankModules.AddToInventory(sender.name);

        // pack multi check
        if (UserPrefs.Singleton.userOptions.AutoAddPackMulti)
        {
            string name = sender.name;
            if (name == "PackI Laser" || name == "PackII Laser" || name == "PackIV Laser")
            {
                NetworkManager.Singleton.playerController.tankModules.AddToInventory("Pack Multiplier");
            }
        }
    }

    public void RemoveFromInventory(GameObject sender)
    {
        if (_Interactable())
        {
            // The module name comes from the first TextMeshProUGUI label in the children, not from
            // sender. An empty label means nothing is removed.
            string name = base.transform.GetComponentInChildren<TextMeshProUGUI>().text;
            if (name != "")
            {
                NetworkManager.Singleton.playerController.tankModules.RemoveFromInventory(name);
                StandardLoadOut.Singleton.ResetColors();
            }
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            // Example: a left click at 10.0 s stores 10.0. A second click at 10.3 s acts because
            // 10.4 > 10.3, but one at 10.5 s fails and opens a new window. The stamp is not
            // updated when a click acts.
            if (lastLeftClick + interval > Time.time)
            {
                string name = base.transform.name;
                if ((name != "") && (name != "Label") && base.transform.GetComponent<Button>().interactable)
                {
                    NetworkManager.Singleton.playerController.tankModules.AddToInventory(name);

                    // pack multi check
                    if (UserPrefs.Singleton.userOptions.AutoAddPackMulti)
                    {
                        if (name == "PackI Laser" || name == "PackII Laser" || name == "PackIV Laser")
                        {
                            NetworkManager.Singleton.playerController.tankModules.AddToInventory("Pack Multiplier");
                        }
                    }
                }
            }
            else
            {
                lastLeftClick = Time.time;
            }
        }

        // When removal is not allowed, right clicks are ignored entirely and their time is not
        // recorded either.
        if (eventData.button == PointerEventData.InputButton.Right && _Interactable())
        {
            if (lastRightClick + interval > Time.time)
            {
                string name = base.transform.name;
                if ((name != "") && (name != "Label") && base.transform.GetComponent<Button>().interactable)
                {
                    NetworkManager.Singleton.playerController.tankModules.RemoveFromInventory(name);
                    StandardLoadOut.Singleton.ResetColors();
                }
            }
            else
            {
                lastRightClick = Time.time;
            }
        }
    }
}
