/*
 * Each frame, shows its first child as a warning when the tank falls faster than the falling
 * damage threshold and has neither a dampener nor immunity.
 */
using UnityEngine;

public class FallingDmgNotifUI : MonoBehaviour
{
    // make singleton
    static FallingDmgNotifUI _singleton;
    public static FallingDmgNotifUI Singleton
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
                Debug.Log($"{nameof(FallingDmgNotifUI)} instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    void Awake()
    {
        Singleton = this;
    }
    
    public void ManagedUpdate()
    {
        // Negated so that downward motion is positive: a y velocity of -20 gives a falling speed
        // of 20, while rising gives a negative value.
        var fallingSpeed = -NetworkManager.Singleton.playerController.tankProps.rigidBody.linearVelocity.y;
        bool shouldDo = fallingSpeed > GameParams.fallingDamageVelocityThreshold;
        
        if (shouldDo)
            shouldDo = !NetworkManager.Singleton.playerController.tankModules.dampener &&
                       !NetworkManager.Singleton.playerController.fallingDamageImmunity;
        
        transform.GetChild(0).gameObject.SetActive(shouldDo);
    }
}
