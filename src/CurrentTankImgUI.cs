/*
 * When enabled, hides every child and then shows only the child whose index equals the player's
 * current tank id, so child order must follow tank ids.
 */
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Determines what image appears
/// </summary>
public class CurrentTankImgUI : MonoBehaviour
{

    private void OnEnable()
    {
        for (int i = 0; i < base.transform.childCount; i++)
        {
            base.transform.GetChild(i).gameObject.SetActive(false);
        }

        base.transform.GetChild(NetworkManager.Singleton.playerController.tankSelector.currentTankId).gameObject.SetActive(true);
    }

}
