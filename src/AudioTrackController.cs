/*
 * Plays one randomly chosen music track from the AudioSources under this object, stopping every
 * track first. All tracks are scaled by the lower of the master and music volume options.
 */
using System;
using UnityEngine;

public class AudioTrackController : MonoBehaviour
{
    public AudioSource[] audioTracks;
    private System.Random rand;
    
    [SerializeField]
    private int currentAudioTrack;

    // singleton references
    private static AudioTrackController _singleton;
    public static AudioTrackController Singleton
    {
        get => _singleton;
        private set
        {
            if (_singleton == null)
                _singleton = value;
            else if (_singleton != value)
            {
                Debug.Log($"{nameof(AudioTrackController)} instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    private void Awake()
    {
        Singleton = this;
        // Includes inactive children, so disabled tracks are still candidates for Play.
        audioTracks = GetComponentsInChildren<AudioSource>(true);
        rand = new System.Random();
    }

    public void AdjustVolume(float newVolume)
    {
        // For example, newVolume 1 with master 0.8 and music 0.5 gives 0.5 on every track, whether
        // it is playing or not.
        var totalNewVol = newVolume * Mathf.Min(UserPrefs.Singleton.userOptions.MasterVolume, UserPrefs.Singleton.userOptions.MusicVolume);
        foreach(var track in audioTracks)
        {
            track.volume = totalNewVol;
        }
    }

    public void Play(float atVolume = 1f)
    {
        // The same track can be picked twice in a row; a track already playing is stopped first.
        Stop();
        // The upper bound is exclusive, so every index is reachable. With no tracks, the indexing
        // below throws.
        currentAudioTrack = rand.Next(0, audioTracks.Length);
        audioTracks[currentAudioTrack].Play();
        AdjustVolume(atVolume);
    }
    
    public void Stop()
    {
        foreach (var track in audioTracks)
        {
            track.Stop();
        }
    }
}
