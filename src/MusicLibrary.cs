using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The music tracks, in EMusic order; the asset lives in Resources/MusicLibrary.
/// </summary>
public class MusicLibrary : ScriptableObject
{
    public List<AudioClip> tracks;
}
