/*
 * Shows one module description at a time under descriptions, through a single scene-wide instance
 * whose duplicates are destroyed in Awake.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// Turn on/off the about text for each module.
/// </summary>
public class DescriptionsTogglerUI : MonoBehaviour
{
    private static DescriptionsTogglerUI _singleton;
    public Transform descriptions;
    public bool moduleDisplaying;
    [SerializeField] private int currentDisplayChild;

    public static DescriptionsTogglerUI Singleton
    {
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
                Debug.Log($"{nameof(DescriptionsTogglerUI)} instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }
    private void Awake() => Singleton = this;

    /// <summary>
    /// Unity also calls a method with this name in the editor when the component is added or reset.
    /// </summary>
    private void Reset()
    {
        for (int i = 0; i < descriptions.childCount; i++)
        {
            descriptions.GetChild(i).gameObject.SetActive(false);
        }
    }
    public void ToggleDescription(int childId)
    {
        Reset();
        descriptions.GetChild(childId).gameObject.SetActive(true);

        // Ids above 3 count as module descriptions: 4 sets moduleDisplaying to true, 3 sets it to
        // false.
        moduleDisplaying = (childId > 3);
        currentDisplayChild = childId;
    }
}
