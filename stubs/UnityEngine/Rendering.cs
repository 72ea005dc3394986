// Engine stand-in (UnityEngine.Rendering, Rendering.Universal): post-processing volumes that keep their values.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class Volume : UnityEngine.MonoBehaviour { public VolumeProfile profile { get; set; } }
    public class VolumeProfile : UnityEngine.ScriptableObject
    {
        public bool TryGet<T>(out T component) where T : VolumeComponent { component = null; return false; }
    }
    public class VolumeComponent : UnityEngine.ScriptableObject { public bool active { get; set; } }
    public class VolumeParameter<T> { public T value { get; set; } public void Override(T x) { } }
    public class ClampedFloatParameter : VolumeParameter<float> { }
    public class FloatParameter : VolumeParameter<float> { }
    public class BoolParameter : VolumeParameter<bool> { }
}
namespace UnityEngine.Rendering.Universal
{
    using UnityEngine.Rendering;
    public class ColorAdjustments : VolumeComponent { public FloatParameter postExposure; }
    public class DepthOfField : VolumeComponent { }
    public class FilmGrain : VolumeComponent { }
    public class LensDistortion : VolumeComponent { public ClampedFloatParameter intensity; }
    public class ChromaticAberration : VolumeComponent { public ClampedFloatParameter intensity; }
    public class MotionBlur : VolumeComponent { public ClampedFloatParameter intensity; }
}
