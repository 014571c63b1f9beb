using System.Collections.Generic;
using TelneRen.Utils;
using UnityEngine;

public enum EMusic
{
    IntroMusic,
    HomeMusic
}

/// <summary>
/// Plays one music track at a time, looping.
/// </summary>
public class MusicManager : MonoSingleton<MusicManager>
{
    private AudioSource audioSource;
    private List<AudioClip> tracks;

    public override void Init()
    {
        base.Init();

        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.loop = true;
        audioSource.playOnAwake = false;
        tracks = Resources.Load<MusicLibrary>("MusicLibrary").tracks;
    }

    /// <summary>
    /// A track already playing goes on from where it is.
    /// </summary>
    public void PlayMusic(EMusic music)
    {
        AudioClip clip = tracks[(int)music];

        if (audioSource.clip == clip && audioSource.isPlaying)
        {
            return;
        }

        audioSource.clip = clip;
        audioSource.Play();
    }

    public void StopMusic()
    {
        audioSource.Stop();
    }
}
