using UnityEngine;

namespace TelneRen.Utils
{
    public static class AudioSourceExtensions
    {
        /// <summary>
        /// Sets the clip and plays it from the start.
        /// </summary>
        public static void Play(this AudioSource audioSource, AudioClip clip)
        {
            audioSource.clip = clip;
            audioSource.Play();
        }
    }
}
