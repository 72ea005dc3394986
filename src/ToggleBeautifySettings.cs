/*
 * Switches post-processing effects on one shared volume profile for respawn, barrel camera and
 * motion blur, and drives a separate night-vision volume. Each toggle edits only the overrides
 * already present in the profile, skipping any missing ones. Night-vision exposure comes from a
 * curve sampled at the current time of day. The instance is registered in Awake, so callers use
 * Singleton afterward.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Enviro;

public class ToggleBeautifySettings : MonoBehaviour
{
    [SerializeField] private VolumeProfile profile;
    [Header("Night Vision")]
    public Volume nvVolume;
    public VolumeProfile nvProfile;
    public AnimationCurve nvExposure;

    public GameObject respawnAudio;

    private static ToggleBeautifySettings _singleton;

    public static ToggleBeautifySettings Singleton
    {
        get => _singleton;
        private set
        {
            if (_singleton == null)
            {
                _singleton = value;
            }
            else if (_singleton != value)
            {
                Debug.Log($"{nameof(ToggleBeautifySettings)} instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }


    private void Awake()
    {
        Singleton = this;
        var volume = GetComponent<Volume>();
        // Replaces the serialized profile with the one on this object's Volume, so every toggle
        // edits that profile.
        profile = volume?.profile;
    }

    public void ToggleRespawnFx(bool toggle)
    {
        if (profile.TryGet<ColorAdjustments>(out var colorAdjustments))
        {
            colorAdjustments.active = toggle;
        }

        if (profile.TryGet<DepthOfField>(out var depthOfField))
        {
            depthOfField.active = toggle;
        }

        if (profile.TryGet<FilmGrain>(out var filmGrain))
        {
            filmGrain.active = toggle;
        }

        respawnAudio.SetActive(toggle);
    }

    public void ToggleBarrelCamFx(bool toggle)
    {
        if (profile.TryGet<LensDistortion>(out var lensDistortion))
        {
            // A negative distortion bulges the view; both effects return to zero when turned off.
            lensDistortion.intensity.Override(toggle ? -0.2f : 0.0f);
        }

        if (profile.TryGet<ChromaticAberration>(out var ca))
        {
            ca.intensity.Override(toggle ? 0.05f : 0.0f);
        }
    }

    public void ToggleMotionBlur(bool toggle)
    {
        if (profile.TryGet<MotionBlur>(out var mb))
        {
            mb.intensity.Override(toggle ? 1.0f : 0.0f);
        }
    }

    private float _GetNVExposure()
    {
        // Maps hours onto 0 to 1; at 12 hours time is 0.5, and a curve value of 0.5 there gives
        // exposure -2.
        var time = EnviroManager.instance.Time.GetTimeOfDay() / 24.0f;

        return -4.0f * nvExposure.Evaluate(time);
    }

    public void ToggleNV(bool toggle)
    {
        nvVolume.enabled = toggle;
        // Exposure is set only when turning on, from that moment's time, and does not update while
        // night vision stays on.
        if (toggle)
        {
            if (nvProfile.TryGet<ColorAdjustments>(out var colorAdjustments))
            {
                colorAdjustments.postExposure.Override(_GetNVExposure());
            }
        }
    }
}
