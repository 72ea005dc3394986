/*
 * Sets up the Enviro weather and sky for an arena while enabled, and restores clear weather when
 * disabled. OnEnable picks the weather preset. It then either pins a fixed clock with simulation
 * off, or derives the clock from the server tick and the arena's hour offset. It also switches
 * arena clouds and finds a VolumetricFog under its parent. While the clock is simulated, Update
 * drives aurora, ground fog, cloud shadows and, optionally, snow, rain and fog volume from the
 * time of day, mostly by sampling curves over the day normalized to 0–1. OnDisable zeroes
 * emissions and volumes and resets latitude and longitude.
 */
using System;
using UnityEngine;
using Enviro;
using VolumetricFogAndMist2;


public class SkyboxSetter : MonoBehaviour
{
    public string enviroWeatherName = "Cloudy 1";
    public Material skyMaterial;
    public float rainVolumeModifier = 1f;

    /// <summary>
    /// Day number taken from the server tick in _SetLocationTime and written into Enviro's day
    /// field.
    /// </summary>
    public uint currentDay;
    /// <summary>
    /// When true, the clock is pinned, Update does nothing and the arena pool's Enviro clouds are
    /// turned off.
    /// </summary>
    public bool fixedTod;

    [Header("Volumetric Fog")]
    public bool renderVolFog;
    /// <summary>
    /// Looked up in OnEnable only when renderVolFog is set; fogVolumeEnabled guards every use of it
    /// in _UpdateFog.
    /// </summary>
    VolumetricFog fogVolume;
    bool fogVolumeEnabled;
    /// <summary>
    /// Sampled at time of day / 24; the result times 0.8 becomes the volumetric fog density.
    /// </summary>
    public AnimationCurve fogCurve;
    public bool fogSpeedEnabled;
    public AnimationCurve fogSpeed;
    public bool isSandStorm;

    [Header("Distant Fog")]
    public bool heightDensityEnabled;
    public AnimationCurve heightDensity;

    [Header("Snow")]
    public bool snowEnabled;
    public AnimationCurve snowCurve;
    /// <summary>
    /// Scales the snowCurve sample after it is clamped to 0–1.
    /// </summary>
    public float maxSnowEmission;

    [Header("Rain")]
    public bool rainEnabled;
    public AnimationCurve rainCurve;
    public float maxRainEmission;

    [Header("Fixed Time of Day Settings")]
    public int presetMinutes;
    public int presetHours;
    public float presetLatitude;
    public float presetLongitude;
    public float lightingIntensity;

    private void OnEnable()
    {
        EnviroManager.instance.Weather.ChangeWeather(enviroWeatherName);

        // Snow emission is zeroed only for this exact preset name. Other presets keep their
        // emission until Update or OnDisable sets it.
        if (enviroWeatherName == "Cloudy 1")
        {
            _SetSnowEmission(0f);
        }


        if (fixedTod)
        {
            _SetFixedTime();
        }
        else
        {
            _SetLocationTime();
        }

        // Enviro clouds in the arena pool are on only while the clock is simulated.
        ArenaPool.Singleton.enviroCloudsOn = !fixedTod;


        if (renderVolFog)
        {
            // The search covers the parent's hierarchy, so transform.parent must exist whenever
            // renderVolFog is set.
            fogVolume = transform.parent.GetComponentInChildren<VolumetricFog>();
            if (fogVolume != null)
            {
                fogVolumeEnabled = true;
            }
            else
            {
                fogVolumeEnabled = false;
            }

        }
    }

    private void OnDisable()
    {
        if (snowEnabled)
        {
            _SetSnowEmission(0f);
        }

        if (rainEnabled)
        {
            _SetRainEmission(0f);
        }

        if (isSandStorm)
        {
            _SetSandStormVol(0f);
        }

        // The switch to a clear preset and zero coordinates comes after the overrides above have
        // been zeroed.
        EnviroManager.instance.Weather.ChangeWeather("Clear Sky");

        EnviroManager.instance.Time.Settings.latitude = 0f;
        EnviroManager.instance.Time.Settings.longitude = 0f;

    }

    private void Update()
    {
        // With a fixed clock, none of the time-driven effects run, so they keep whatever values
        // they last had.
        if (!fixedTod)
        {
            _UpdateAurora();
            _UpdateFog();
            _UpdateCloudShadows();

            if (snowEnabled)
            {
                _UpdateSnow();
            }

            if (rainEnabled)
            {
                _UpdateRain();
            }
        }
    }

    /// <summary>
    /// this function is used for the tutorial mode and does not depend on the server ticks
    /// </summary>
    private void _SetFixedTime()
    {
        EnviroManager.instance.Time.seconds = 30;
        EnviroManager.instance.Time.days = 1;
        EnviroManager.instance.Time.months = 1;
        EnviroManager.instance.Time.years = 1;
        // Simulation is off so the preset hour and minute stay in place.
        EnviroManager.instance.Time.Settings.simulate = false;
        EnviroManager.instance.Time.Settings.latitude = presetLatitude;
        EnviroManager.instance.Time.Settings.longitude = presetLongitude;

        EnviroManager.instance.Time.minutes = presetMinutes;
        EnviroManager.instance.Time.hours = presetHours;

        // Cloud shadows are set once here, because Update skips them when the clock is fixed.
        _UpdateCloudShadows();
    }

    private void _SetLocationTime()
    {
        // Maps the server tick onto a 24-hour clock. One game day is 864000 ticks. Midnight to 6am
        // and 6pm to midnight take 54000 ticks each (9000 per hour), and 6am to 6pm takes 756000
        // ticks (63000 per hour).
        uint adjustedServerTick = NetworkManager.Singleton.ServerTick;
        int optionLocation = NetworkManager.Singleton.playerPool.localPlayerManager.info.location;
        uint gameDayScalar = 864000;
        uint nightStartKick = 756000;
        uint dayStartKick = 54000;
        uint dayHourKick = 63000;
        uint hourKick = 9000;

        int hourOffset = ArenaPool.Singleton.arenaData[optionLocation].hoursOffset;
        // Each unit of hoursOffset advances the tick by 54000, one sixteenth of a game day.
        adjustedServerTick += (uint)(hourOffset * dayStartKick);

        // For example, tick 1,000,000 gives currentDay 1 and newSeconds 136000, so normTime is
        // about 0.157 and the daytime branch runs.
        currentDay = adjustedServerTick / gameDayScalar;
        uint newSeconds = adjustedServerTick - gameDayScalar * currentDay;
        float normTime = (float)newSeconds / gameDayScalar;

        //6am - 6pm
        uint tHours = 0;
        float tMinutes = 0;
        if(normTime < 0.0625) // Midnight - 6am: < 1.5 Quarter Days
        {
            uint adjustedSeconds = newSeconds;
            uint newHours = adjustedSeconds / hourKick;
            tMinutes = (float)(adjustedSeconds - hourKick * newHours) / hourKick;
            tHours = newHours + 0;

        }
        else if (normTime > (0.9375)) // 6pm - Midnight: > 3.5 Quarter Days
        {
            // Subtracting 810000 leaves the ticks past 6pm. For example, newSeconds 819000 leaves
            // 9000, one hour, which gives 19:00.
            uint adjustedSeconds = newSeconds - (dayStartKick + nightStartKick);
            uint newHours = adjustedSeconds / hourKick;
            tMinutes = (float)(adjustedSeconds - hourKick * newHours) / hourKick;
            tHours = newHours + 18;

        }
        else // 6am - 6pm
        {
            // Continuing the example, 136000 − 54000 = 82000 is one full 63000-tick hour plus
            // 19000, so the time is 7 hours and 19000/63000 × 60 ≈ 18 minutes.
            uint adjustedSeconds = newSeconds - dayStartKick;
            uint newHours = adjustedSeconds / dayHourKick;
            tMinutes = (float)(adjustedSeconds - dayHourKick * newHours) / dayHourKick;
            tHours = newHours + 6;

        }

        // The fraction of an hour becomes whole minutes by truncation, so the result is always
        // 0–59.
        uint tMins = (uint)(tMinutes * 60);

        // Seconds are pinned at 30 and month and year at 1; only the hour, minute and day come
        // from the tick, and simulation is switched back on.
        EnviroManager.instance.Time.seconds = 30;
        EnviroManager.instance.Time.minutes = Convert.ToInt32(tMins);
        EnviroManager.instance.Time.hours = Convert.ToInt32(tHours);
        EnviroManager.instance.Time.days = Convert.ToInt32(currentDay);
        EnviroManager.instance.Time.months = 1;
        EnviroManager.instance.Time.years = 1;
        EnviroManager.instance.Time.Settings.simulate = true;

    }
    /// <summary>
    /// Aurora brightness peaks at 75 at 1:00 and falls linearly to 0 at midnight and at 2:00; for
    /// example, 0.5 gives 37.5.
    /// </summary>
    private void _UpdateAurora()
    {
        float envTime = EnviroManager.instance.Time.GetTimeOfDay();

        float auroraBrightness = 0f;

        if (envTime > 0f && envTime < 2f)
        {
            float delta = Mathf.Abs(1f - EnviroManager.instance.Time.GetTimeOfDay());

            auroraBrightness = (75f * (1f - delta));

        }

        EnviroManager.instance.Aurora.Settings.auroraBrightness = auroraBrightness;
    }
    private void _SetSnowEmission(float newEmission)
    {
        // Writes the same emission to the first two effect overrides of the target weather type,
        // so both indices must exist in that preset.
        EnviroManager.instance.Weather.targetWeatherType.effectsOverride.effectsOverride[0].emission = newEmission;
        EnviroManager.instance.Weather.targetWeatherType.effectsOverride.effectsOverride[1].emission = newEmission;

    }

    /// <summary>
    /// this function changes the emissions to scale with the middle population controller in game.
    /// the low population emission scales with the square of the emission set in PopControl,
    /// this is so that there is never too few trail particles emitted
    /// </summary>
    private void _SetRainEmission(float newEmission)
    {
        // For example, newEmission 0.5 gives 0.25 for the second effect; any value between 0 and 1
        // makes the second one smaller.
        float newLoEmission = newEmission * newEmission;

        EnviroManager.instance.Weather.targetWeatherType.effectsOverride.effectsOverride[0].emission = newEmission;
        EnviroManager.instance.Weather.targetWeatherType.effectsOverride.effectsOverride[1].emission = newLoEmission;

        //basically have a light mist that transitions to a thicker mist
        float newMistEmission = 1f - newEmission;

        // Mist volume is the complement of the rain level, so 0.3 rain gives 0.7 mist, but it
        // drops to 0 once rain stops.
        if (newEmission <= 0f)
        {
            newMistEmission = 0f;
        }

        // Each of the three audio volumes is WeatherVolume × rainVolumeModifier × its own level.
        float volumeMod = UserPrefs.Singleton.userOptions.WeatherVolume;

        EnviroManager.instance.Weather.targetWeatherType.audioOverride.weatherOverride[0].volume = volumeMod * rainVolumeModifier * newEmission;
        EnviroManager.instance.Weather.targetWeatherType.audioOverride.weatherOverride[1].volume = volumeMod * rainVolumeModifier * newLoEmission;
        EnviroManager.instance.Weather.targetWeatherType.audioOverride.weatherOverride[2].volume = volumeMod * rainVolumeModifier * newMistEmission;

    }

    private void _SetSandStormVol(float newVolume)
    {
        // Writes the first audio override of the target weather type, the same slot the rain audio
        // uses.
        EnviroManager.instance.Weather.targetWeatherType.audioOverride.weatherOverride[0].volume = newVolume;
    }

    private void _UpdateSnow()
    {
        // Dividing by 24 makes the curve's 0–1 axis span one day, so 18:00 samples at 0.75. The
        // clamped sample then scales maxSnowEmission.
        float envTime = EnviroManager.instance.Time.GetTimeOfDay() / 24;
        float newSnow = snowCurve.Evaluate(envTime);
        newSnow = maxSnowEmission * Mathf.Clamp(newSnow, 0f, 1f);
        _SetSnowEmission(newSnow);

    }

    private void _UpdateRain()
    {
        // Same mapping as snow: the day fraction samples rainCurve, and the result is clamped and
        // scaled by maxRainEmission.
        float envTime = EnviroManager.instance.Time.GetTimeOfDay() / 24;
        float newRain = rainCurve.Evaluate(envTime);
        newRain = maxRainEmission * Mathf.Clamp(newRain, 0f, 1f);
        _SetRainEmission(newRain);
    }




    /// <summary>
    /// fogHeight2 is reset to 0 every frame and raised only between 3:00 and 7:00, peaking at 125
    /// at 5:00; for example, 4:00 gives (2 − 1) × 62.5 = 62.5.
    /// </summary>
    private void _UpdateFog()
    {
        float envTime = EnviroManager.instance.Time.GetTimeOfDay();

        //Default
        EnviroManager.instance.Fog.Settings.fogHeight2 = 0;

        //Creates smooth transition from Night to Morning
        if (envTime > 3 && envTime < 7)
        {
            float delta = Mathf.Abs(5f - EnviroManager.instance.Time.GetTimeOfDay());
            EnviroManager.instance.Fog.Settings.fogHeight2 = (2 - delta) * 62.5f;

        }

        // Volumetric fog is updated only when it was found in OnEnable. During a sandstorm, the
        // storm volume follows half the fog curve sample.
        if (renderVolFog && fogVolumeEnabled)
        {
            float normalTime = envTime / 24;
            float fogDensity = fogCurve.Evaluate(normalTime);

            fogVolume.settings.density = 0.8f * fogDensity;

            if (isSandStorm)
            {
                _SetSandStormVol(0.5f * fogDensity);
            }

            if (fogSpeedEnabled)
            {
                // Wind points along negative Z, with a magnitude of 0.025 times the curve sample.
                Vector3 fogSpeedVec = new Vector3(0f, 0f, -0.025f * fogSpeed.Evaluate(normalTime));
                fogVolume.settings.windDirection = fogSpeedVec;

            }

            if (heightDensityEnabled)
            {
                fogVolume.settings.distantFogHeightDensity = heightDensity.Evaluate(normalTime);
            }
        }
    }

    /// <summary>
    /// Cloud shadows are off between 4:00–8:00 and 16:00–20:00 and at intensity 2 otherwise. The
    /// exact boundaries 4, 8, 16 and 20 fall into the intensity-2 branch.
    /// </summary>
    private void _UpdateCloudShadows()
    {
        float envTime = EnviroManager.instance.Time.GetTimeOfDay();

        if (envTime > 4 && envTime < 8)
        {
            EnviroManager.instance.VolumetricClouds.settingsGlobal.cloudShadowsIntensity = 0;
        }
        else if (envTime > 16 && envTime < 20)
        {
            EnviroManager.instance.VolumetricClouds.settingsGlobal.cloudShadowsIntensity = 0;
        }
        else
        {
            EnviroManager.instance.VolumetricClouds.settingsGlobal.cloudShadowsIntensity = 2;
        }
    }



}
