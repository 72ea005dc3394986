// Asset-package stand-ins (Enviro, Beautify, Volumetric Fog & Mist 2, Tasty Grass Shader, FXV shields): they keep the values they are given and draw nothing.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Enviro
{
    public class EnviroManager : UnityEngine.MonoBehaviour
    {
        public static EnviroManager instance;
        public EnviroTimeModule Time = new EnviroTimeModule();
        public EnviroWeatherModule Weather = new EnviroWeatherModule();
        public EnviroQualityModule Quality = new EnviroQualityModule();
        public EnviroVolumetricCloudsModule VolumetricClouds = new EnviroVolumetricCloudsModule();
        public EnviroFogModule Fog = new EnviroFogModule();
        public EnviroAuroraModule Aurora = new EnviroAuroraModule();
        public bool isNight;
        public float solarTime;
        void Awake() => instance = this;
        // The asset derives the day's state from its time each frame: night before 6 and from 18; the sun's height
        // 0 at midnight, 0.5 at sunrise and sunset, 1 at noon.
        void Update()
        {
            isNight = Time.hours < 6 || Time.hours >= 18;
            solarTime = (1f - (float)Math.Cos(Time.GetTimeOfDay() / 24.0 * 2.0 * Math.PI)) * 0.5f;
        }
        void OnDestroy() { if (instance == this) instance = null; }
    }
    public class EnviroTimeModule
    {
        public int seconds, minutes, hours, days, months, years;
        public EnviroTimeSettings Settings = new EnviroTimeSettings();
        // Hours of the day, 0 to 24.
        public float GetTimeOfDay() => hours + minutes / 60f + seconds / 3600f;
    }
    public class EnviroTimeSettings { public bool simulate; public float latitude; public float longitude; }
    // The weather's effect and audio lists are scene content that the host gives; changing weather draws nothing.
    public class EnviroWeatherModule { public EnviroWeatherType targetWeatherType = new EnviroWeatherType(); public void ChangeWeather(string weatherTypeName) { } }
    public class EnviroWeatherType { public EnviroEffectsOverride effectsOverride = new EnviroEffectsOverride(); public EnviroAudioOverride audioOverride = new EnviroAudioOverride(); }
    public class EnviroEffectsOverride { public List<EnviroEffectOverride> effectsOverride = new List<EnviroEffectOverride>(); }
    public class EnviroEffectOverride { public float emission; }
    public class EnviroAudioOverride { public List<EnviroAudioClipOverride> weatherOverride = new List<EnviroAudioClipOverride>(); }
    public class EnviroAudioClipOverride { public float volume; }
    public class EnviroQualityModule { public EnviroQualitySettings Settings = new EnviroQualitySettings(); }
    public class EnviroQualitySettings { public List<EnviroQuality> Qualities = new List<EnviroQuality>(); public EnviroQuality defaultQuality; }
    public class EnviroQuality : UnityEngine.ScriptableObject { }
    public class EnviroVolumetricCloudsModule { public EnviroVolumetricCloudsGlobalSettings settingsGlobal = new EnviroVolumetricCloudsGlobalSettings(); }
    public class EnviroVolumetricCloudsGlobalSettings { public bool cloudShadows; public float cloudShadowsIntensity; }
    public class EnviroFogModule { public EnviroFogSettings Settings = new EnviroFogSettings(); }
    public class EnviroFogSettings { public float fogHeight2; }
    public class EnviroAuroraModule { public EnviroAuroraSettings Settings = new EnviroAuroraSettings(); }
    public class EnviroAuroraSettings { public float auroraBrightness; }
}
namespace Beautify.Universal
{
    using UnityEngine.Rendering;
    // The package finds its settings in the global volume; here there is one set of settings.
    public class BeautifySettings : UnityEngine.MonoBehaviour { static Beautify _settings; public static Beautify settings => _settings ??= new Beautify(); }
    public class Beautify : VolumeComponent
    {
        public BoolParameter depthOfField = new BoolParameter();
        public ClampedFloatParameter sunFlaresIntensity = new ClampedFloatParameter();
        public ClampedFloatParameter vignettingOuterRing = new ClampedFloatParameter();
        public ClampedFloatParameter vignettingInnerRing = new ClampedFloatParameter();
    }
}
namespace VolumetricFogAndMist2
{
    public class VolumetricFog : UnityEngine.MonoBehaviour { public VolumetricFogProfile settings = new VolumetricFogProfile(); }
    public class VolumetricFogProfile : UnityEngine.ScriptableObject { public float density; public UnityEngine.Vector3 windDirection; public float distantFogHeightDensity; }
}
namespace SymmetryBreakStudio.TastyGrassShader
{
    public class TgsForUnityTerrain : UnityEngine.MonoBehaviour { }
    public class TgsCollider : UnityEngine.MonoBehaviour { }
}
namespace FXV { public class Shield : UnityEngine.MonoBehaviour { public void OnHit(UnityEngine.Vector3 hitPos, UnityEngine.Vector3 hitNormal, float hitScale, float hitDuration) { } } }
