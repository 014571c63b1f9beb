// Stand-in for Unity's audio: no sound is made; a source plays for its clip's length (unscaled
// time, as audio ignores timeScale), or until stopped when it loops.
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }
}

namespace UnityEngine
{
    using System;

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        /// <summary>
        /// channels and stream are ignored, and no samples are kept. Only length is set, as
        /// lengthSamples / frequency: for example, 22050 samples at 44100 Hz give 0.5 s.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        [NonSerialized] private double startTime, endTime = double.MinValue;

        public AudioClip clip { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool mute { get; set; }
        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool bypassReverbZones { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool loop { get; set; }
        public int priority { get; set; } = 128;
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float panStereo { get; set; }
        public float spatialBlend { get; set; }
        public float reverbZoneMix { get; set; } = 1f;

        public bool isPlaying
        {
            get
            {
                double now = EngineHost.unscaledTime;
                return now >= startTime && (loop && clip != null ? endTime > startTime : now < endTime);
            }
        }

        public void Play() => PlayDelayed(0f);

        public void PlayDelayed(float delay)
        {
            startTime = EngineHost.unscaledTime + delay;
            endTime = clip == null ? startTime : startTime + clip.length;
        }

        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f)
        {
            startTime = EngineHost.unscaledTime;
            endTime = System.Math.Max(endTime, startTime + oneShot.length);
        }

        public void Stop() => endTime = double.MinValue;
    }
}
