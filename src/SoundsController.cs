/*
 * Holds audio sources for other code to play. Its only behaviour is to start brownNoise when the
 * component is enabled and stop it when the component is disabled.
 */
using UnityEngine;

public class SoundsController : MonoBehaviour
{
    public AudioSource armorLossSound;
    public AudioSource armorLoss1Sound;
    public AudioSource hitByAPShell;
    public AudioSource rocketAudioSource;
    public AudioSource shieldLossSound;
    public AudioSource missileImpact;
    public AudioSource forceMissileImpact;
    public AudioSource scorpionMissileImpact;
    public AudioSource deactMissileImpact;
    public AudioSource brownNoise;

    [Header("Sound Notifications")]
    public AudioSource enterArena;
    public AudioSource errorNotification;
    public AudioSource chat;

    private void OnEnable()
    {
        brownNoise.Play();
    }

    private void OnDisable()
    {
        brownNoise.Stop();
    }
}
