// Asset-package stand-ins (Enviro, Beautify, Volumetric Fog & Mist 2, Tasty Grass Shader, FXV shields): they keep the values they are given and draw nothing.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Enviro
{
    public class EnviroManager : UnityEngine.MonoBehaviour
    {
        public static EnviroManager instance;
        public EnviroTimeModule Time;
        public EnviroWeatherModule Weather;
        public EnviroQualityModule Quality;
        public EnviroVolumetricCloudsModule VolumetricClouds;
        public EnviroFogModule Fog;
        public EnviroAuroraModule Aurora;
        public bool isNight;
        public float solarTime;
    }
    public class EnviroTimeModule
    {
        public int seconds, minutes, hours, days, months, years;
        public EnviroTimeSettings Settings;
        public float GetTimeOfDay() => 0f;
    }
    public class EnviroTimeSettings { public bool simulate; public float latitude; public float longitude; }
    public class EnviroWeatherModule { public EnviroWeatherType targetWeatherType; public void ChangeWeather(string weatherTypeName) { } }
    public class EnviroWeatherType { public EnviroEffectsOverride effectsOverride; public EnviroAudioOverride audioOverride; }
    public class EnviroEffectsOverride { public List<EnviroEffectOverride> effectsOverride; }
    public class EnviroEffectOverride { public float emission; }
    public class EnviroAudioOverride { public List<EnviroAudioClipOverride> weatherOverride; }
    public class EnviroAudioClipOverride { public float volume; }
    public class EnviroQualityModule { public EnviroQualitySettings Settings; }
    public class EnviroQualitySettings { public List<EnviroQuality> Qualities; public EnviroQuality defaultQuality; }
    public class EnviroQuality : UnityEngine.ScriptableObject { }
    public class EnviroVolumetricCloudsModule { public EnviroVolumetricCloudsGlobalSettings settingsGlobal; }
    public class EnviroVolumetricCloudsGlobalSettings { public bool cloudShadows; public float cloudShadowsIntensity; }
    public class EnviroFogModule { public EnviroFogSettings Settings; }
    public class EnviroFogSettings { public float fogHeight2; }
    public class EnviroAuroraModule { public EnviroAuroraSettings Settings; }
    public class EnviroAuroraSettings { public float auroraBrightness; }
}
namespace Beautify.Universal
{
    using UnityEngine.Rendering;
    public class BeautifySettings : UnityEngine.MonoBehaviour { public static Beautify settings => null; }
    public class Beautify : VolumeComponent
    {
        public BoolParameter depthOfField;
        public ClampedFloatParameter sunFlaresIntensity;
        public ClampedFloatParameter vignettingOuterRing;
        public ClampedFloatParameter vignettingInnerRing;
    }
}
namespace VolumetricFogAndMist2
{
    public class VolumetricFog : UnityEngine.MonoBehaviour { public VolumetricFogProfile settings; }
    public class VolumetricFogProfile : UnityEngine.ScriptableObject { public float density; public UnityEngine.Vector3 windDirection; public float distantFogHeightDensity; }
}
namespace SymmetryBreakStudio.TastyGrassShader
{
    public class TgsForUnityTerrain : UnityEngine.MonoBehaviour { }
    public class TgsCollider : UnityEngine.MonoBehaviour { }
}
namespace FXV { public class Shield : UnityEngine.MonoBehaviour { public void OnHit(UnityEngine.Vector3 hitPos, UnityEngine.Vector3 hitNormal, float hitScale, float hitDuration) { } } }
