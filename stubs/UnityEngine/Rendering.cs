// Engine stand-in (UnityEngine.Rendering, Rendering.Universal): post-processing volumes that keep their values.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class Volume : UnityEngine.MonoBehaviour { public VolumeProfile profile { get; set; } }
    public class VolumeProfile : UnityEngine.ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();
        public T Add<T>() where T : VolumeComponent, new()
        {
            T component = new T();
            // Adding a type that is already present appends a second component here, while URP's
            // VolumeProfile.Add throws.
            components.Add(component);
            return component;
        }
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (VolumeComponent c in components)
                if (c is T t) { component = t; return true; }
            component = null;
            return false;
        }
    }
    public class VolumeComponent : UnityEngine.ScriptableObject { public bool active { get; set; } = true; }
    public class VolumeParameter<T>
    {
        public bool overrideState { get; set; }
        public T value { get; set; }
        public void Override(T x) { overrideState = true; value = x; }
    }
    /// <summary>
    /// Values are never clamped here, unlike URP, whose ClampedFloatParameter keeps its value
    /// within its min and max.
    /// </summary>
    public class ClampedFloatParameter : VolumeParameter<float> { }
    public class FloatParameter : VolumeParameter<float> { }
    public class BoolParameter : VolumeParameter<bool> { }
}
namespace UnityEngine.Rendering.Universal
{
    using UnityEngine.Rendering;
    public class ColorAdjustments : VolumeComponent { public FloatParameter postExposure = new FloatParameter(); }
    public class DepthOfField : VolumeComponent { }
    public class FilmGrain : VolumeComponent { }
    public class LensDistortion : VolumeComponent { public ClampedFloatParameter intensity = new ClampedFloatParameter(); }
    public class ChromaticAberration : VolumeComponent { public ClampedFloatParameter intensity = new ClampedFloatParameter(); }
    public class MotionBlur : VolumeComponent { public ClampedFloatParameter intensity = new ClampedFloatParameter(); }
}
