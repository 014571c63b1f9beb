/*
 * Plays one-shot or looping audio clips through a pool of reusable AudioSource objects owned by a
 * singleton. Init builds one template object carrying an AudioSource and a PooledObject and
 * registers it with the PoolManager, so Init must run before any PlayAudioClip call. Each play
 * spawns an instance, resets it to fixed defaults, applies the caller's AudioSourceOption list in
 * order, optionally moves it, starts playback and schedules its return to the pool. The
 * manager-wide mute flag is copied into each source when it is reset.
 */
using TelneRen.Pooling;
using TelneRen.Utils;
using UnityEngine;
using UnityEngine.Audio;

namespace TelneRen.Audio
{
    public class AudioManager : MonoSingleton<AudioManager>
    {
        /// <summary>
        /// Template that PoolManager spawns from; null until Init runs, and Init skips creating it
        /// when it is already set.
        /// </summary>
        private PooledObject pooledAudioSource;
        private bool _mute;
        /// <summary>
        /// Copied onto the template's PooledObject in Init, so changing it afterwards does not
        /// affect the pool already created.
        /// </summary>
        private int instanceCount = 10;

        /// <summary>
        /// One AudioSource setting stored as a boxed value so a mixed list can be passed to
        /// PlayAudioClip; the factory methods make the boxed type match what ApplyOptions unboxes.
        /// </summary>
        public class AudioSourceOption
        {
            public enum OptionType
            {
                // General/Output
                output,
                mute,
                bypassEffects,
                bypassListenerEffects,
                bypassReverbZones,

                // RuntimeSettings
                loop,
                priority,
                volume,
                pitch,
                stereoPan,
                spatialBlend,
                reverbZoneMix
            }

            public OptionType type;
            /// <summary>
            /// Must hold exactly the type ApplyOptions casts to for its option type
            /// (AudioMixerGroup, bool, int or float); built through the constructor with, say, a
            /// boxed int for volume, the unbox throws InvalidCastException.
            /// </summary>
            public object value;

            public AudioSourceOption(OptionType type, object value)
            {
                this.type = type;
                this.value = value;
            }

            // General
            public static AudioSourceOption Output(AudioMixerGroup mixerGroup)
            {
                return new AudioSourceOption(OptionType.output, mixerGroup);
            }

            public static AudioSourceOption Mute(bool mute)
            {
                return new AudioSourceOption(OptionType.mute, mute);
            }

            public static AudioSourceOption BypassEffects(bool bypass)
            {
                return new AudioSourceOption(OptionType.bypassEffects, bypass);
            }

            public static AudioSourceOption BypassListenerEffects(bool bypass)
            {
                return new AudioSourceOption(OptionType.bypassListenerEffects, bypass);
            }

            public static AudioSourceOption BypassReverbZone(bool bypass)
            {
                return new AudioSourceOption(OptionType.bypassReverbZones, bypass);
            }

            // Runtime

            public static AudioSourceOption Loop(bool loop)
            {
                return new AudioSourceOption(OptionType.loop, loop);
            }

            public static AudioSourceOption Priority(int priority)
            {
                return new AudioSourceOption(OptionType.priority, priority);
            }

            public static AudioSourceOption Volume(float volume)
            {
                return new AudioSourceOption(OptionType.volume, volume);
            }

            public static AudioSourceOption Pitch(float pitch)
            {
                return new AudioSourceOption(OptionType.pitch, pitch);
            }

            public static AudioSourceOption StereoPan(float pan)
            {
                return new AudioSourceOption(OptionType.stereoPan, pan);
            }

            public static AudioSourceOption ReverbZoneMix(float reverb)
            {
                return new AudioSourceOption(OptionType.reverbZoneMix, reverb);
            }

        }

        /// <summary>
        /// Read only when a source is reset, so changing it affects later plays and not sources
        /// already playing.
        /// </summary>
        public bool mute
        {
            get { return this._mute; }
            set { this._mute = value; }
        }


        /// <summary>
        /// Runs the base Init first, then creates the template as a child of this manager; calling
        /// Init again does not create a second pool.
        /// </summary>
        public override void Init()
        {
            base.Init();

            if (pooledAudioSource == null)
            {
                GameObject pooledSource = new GameObject("PooledAudioSource");

                pooledSource.transform.SetParent(transform);
                pooledSource.AddComponent<AudioSource>();
                pooledAudioSource = pooledSource.AddComponent<PooledObject>();
                pooledAudioSource.instanceCount = this.instanceCount;

                PoolManager.Instance.CreatePoolForPrefab(pooledAudioSource);
            }
        }

        
     
        /// <summary>
        /// Overload for sounds without a position; params lets options be listed inline, e.g.
        /// PlayAudioClip(clip, AudioSourceOption.Volume(0.5f), AudioSourceOption.Loop(true)).
        /// </summary>
        public void PlayAudioClip(AudioClip clip, params AudioSourceOption[] options)
        {
            PlayAudioClip(clip, null, options);
        }

        /// <summary>
        /// A null position leaves the spawned instance's position unchanged; null options play it
        /// with the reset defaults only.
        /// </summary>
        public void PlayAudioClip(AudioClip clip, Vector3? position = null, AudioSourceOption[] options = null)
        {
            var instance = PoolManager.Instance.Spawn(pooledAudioSource, null);

            AudioSource audioSource = instance.GetComponent<AudioSource>();


            audioSource.clip = clip;
            // ApplyOptions resets the source before applying options, because pooled instances
            // keep the settings from their previous play.
            ApplyOptions(ref audioSource, options);

            if (position != null)
            {
                audioSource.transform.position = (Vector3)position;
            }

            // Despawn delay example: a 3 s clip at pitch 1.5 returns after 2 s, and at pitch -1 it
            // returns after 3 s, since the absolute pitch is used.
            audioSource.Play();

            // The instance returns to the pool once the clip has played at its pitch; a looping
            // source keeps playing.
            if (!audioSource.loop)
                instance.Despawn(clip.length / Mathf.Abs(audioSource.pitch));

        }

        /// <summary>
        /// Options are applied in array order, so when a type appears twice the later value wins;
        /// spatialBlend is handled here although it has no factory method, so it can only be set
        /// through the constructor.
        /// </summary>
        private void ApplyOptions(ref AudioSource audioSource, AudioSourceOption[] options)
        {
            ResetAudioSource(ref audioSource);

            if (options == null)
            {
                return;
            }

            for (int i = 0; i < options.Length; i++)
            {
                switch (options[i].type)
                {
                    case AudioSourceOption.OptionType.output:
                        {
                            audioSource.outputAudioMixerGroup = (AudioMixerGroup)options[i].value;
                            break;
                        }
                    case AudioSourceOption.OptionType.mute:
                        {
                            audioSource.mute = (bool)options[i].value;
                            break;
                        }
                    case AudioSourceOption.OptionType.bypassEffects:
                        {
                            audioSource.bypassEffects = (bool)options[i].value;
                            break;
                        }
                    case AudioSourceOption.OptionType.bypassListenerEffects:
                        {
                            audioSource.bypassListenerEffects = (bool)options[i].value;
                            break;
                        }
                    case AudioSourceOption.OptionType.bypassReverbZones:
                        {
                            audioSource.bypassReverbZones = (bool)options[i].value;
                            break;
                        }
                    case AudioSourceOption.OptionType.loop:
                        {
                            audioSource.loop = (bool)options[i].value;
                            break;
                        }
                    case AudioSourceOption.OptionType.priority:
                        {
                            audioSource.priority = (int)options[i].value;
                            break;
                        }
                    case AudioSourceOption.OptionType.volume:
                        {
                            audioSource.volume = (float)options[i].value;
                            break;
                        }
                    case AudioSourceOption.OptionType.pitch:
                        {
                            audioSource.pitch = (float)options[i].value;
                            break;
                        }
                    case AudioSourceOption.OptionType.stereoPan:
                        {
                            audioSource.panStereo = (float)options[i].value;
                            break;
                        }
                    case AudioSourceOption.OptionType.spatialBlend:
                        {
                            audioSource.spatialBlend = (float)options[i].value;
                            break;
                        }
                    case AudioSourceOption.OptionType.reverbZoneMix:
                        {
                            audioSource.reverbZoneMix = (float)options[i].value;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Sets every property ApplyOptions can change back to fixed values (priority 128, full
        /// volume, normal pitch, centred pan, spatialBlend 0 for fully 2D, full reverb zone mix)
        /// and turns off playOnAwake, so a reused instance keeps none of those options from an
        /// earlier clip.
        /// </summary>
        private void ResetAudioSource(ref AudioSource audioSource)
        {
            audioSource.outputAudioMixerGroup = null;
            audioSource.mute = this.mute;
            audioSource.bypassEffects = false;
            audioSource.bypassListenerEffects = false;
            audioSource.bypassReverbZones = false;
            audioSource.playOnAwake = false;
            audioSource.loop = false;
            audioSource.priority = 128;
            audioSource.volume = 1;
            audioSource.pitch = 1;
            audioSource.panStereo = 0;
            audioSource.spatialBlend = 0;
            audioSource.reverbZoneMix = 1;
        }

    }
}
