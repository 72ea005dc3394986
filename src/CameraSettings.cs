/*
 * Reloads user preferences once after each enable, putting off the Read then Load(false) calls
 * until the first Update.
 */
using UnityEngine;


public class CameraSettings : MonoBehaviour
{
    [Header("UserPrefs Settings")]
    [SerializeField] private bool loaded;


    private void OnEnable()
    {
        loaded = false;
    }

    private void Update()
    {
        if (!loaded)
        {
            UserPrefs.Singleton.Read();
            UserPrefs.Singleton.Load(false);
            loaded = true;
        }
    }

}
