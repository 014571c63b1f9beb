/*
 * Exercises the pooling library and the audio manager from the outside. The tests build prefabs
 * with Make, spawn copies through the PoolManager.Instance singleton and advance time with
 * EngineHost.Run. A pooled object counts as back in its pool once its gameObject is inactive. The
 * cases cover reuse and growth, timed and delayed despawn, despawn after particles finish,
 * spawn-time sound and messages, reset of a UI coin's looks, and how AudioManager applies its
 * options to pooled sources.
 */
using System.Linq;
using TelneRen.Audio;
using TelneRen.Pooling;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Option = TelneRen.Audio.AudioManager.AudioSourceOption;

namespace Gallanix.Tests
{
    public class PoolingTests : EngineTest
    {
        /// <summary>
        /// Ping is private, but the test still expects it to be reached by the "Ping" message that
        /// SendMessageOnSpawn sends, and pings counts those calls.
        /// </summary>
        private class Receiver : MonoBehaviour
        {
            public int pings;
            void Ping() => pings++;
        }

        [Fact]
        public void PoolSpawnsDespawnsReusesAndGrows()
        {
            // instanceCount is 2, so the third Spawn below has to go beyond the initial size, and
            // the test expects three distinct active objects.
            var prefab = Make<PooledObject>(p => p.instanceCount = 2);
            PoolManager.Instance.CreatePoolForPrefab(prefab);
            int spawns = 0, despawns = 0;

            PooledObject first = PoolManager.Instance.Spawn(prefab);
            // The handlers are attached after the first spawn, so that spawn is not counted, and
            // spawns reaches 1 only through the re-spawn further down.
            first.OnSpawn += () => spawns++;
            first.OnDespawn += () => despawns++;
            PooledObject second = PoolManager.Instance.Spawn(prefab);
            PooledObject third = PoolManager.Instance.Spawn(prefab);

            Assert.Equal(3, new[] { first, second, third }.Distinct().Count());
            Assert.True(first.gameObject.activeSelf && third.gameObject.activeSelf);

            first.Despawn();
            // Despawning twice must fire OnDespawn only once, as the despawns == 1 check shows.
            first.Despawn();
            Assert.False(first.gameObject.activeSelf);
            Assert.Equal(1, despawns);
            // The next Spawn must hand back the instance that was just despawned rather than
            // create another.
            Assert.Same(first, PoolManager.Instance.Spawn(prefab));
            Assert.Equal(1, spawns);
        }

        [Fact]
        public void TimedDespawnAndDelayedDespawnReturnToThePool()
        {
            // No CreatePoolForPrefab call comes first here; Spawn is expected to work without it.
            // With a 1 s delay the object is still active at 0.9 s and inactive at 1.1 s.
            var prefab = Make<TimedDespawn>(t => t.despawnDelay = 1f, null, typeof(PooledObject)).GetComponent<PooledObject>();
            PooledObject timed = PoolManager.Instance.Spawn(prefab);
            EngineHost.Run(0.9f);
            Assert.True(timed.gameObject.activeSelf);
            EngineHost.Run(0.2f);
            Assert.False(timed.gameObject.activeSelf);

            var plain = Make<PooledObject>();
            PooledObject delayed = PoolManager.Instance.Spawn(plain);
            // A 0.5 s delay leaves the object active at 0.4 s and inactive at 0.6 s.
            delayed.Despawn(0.5f);
            EngineHost.Run(0.4f);
            Assert.True(delayed.gameObject.activeSelf);
            EngineHost.Run(0.2f);
            Assert.False(delayed.gameObject.activeSelf);
        }

        [Fact]
        public void AutoDespawnShurikenWaitsForItsParticles()
        {
            var prefab = Make<PooledObject>();
            var particles = new GameObject("Sparks").AddComponent<ParticleSystem>();
            var main = particles.main;
            main.duration = 1f;
            particles.transform.SetParent(prefab.transform);
            prefab.gameObject.AddComponent<AutoDespawnShuriken>();

            PooledObject effect = PoolManager.Instance.Spawn(prefab);
            ParticleSystem copy = effect.GetComponentInChildren<ParticleSystem>();
            // The spawned effect carries its own copy of the particle system, not the prefab's.
            Assert.NotSame(particles, copy);
            Assert.True(copy.IsAlive());

            EngineHost.Run(0.6f);
            Assert.True(effect.gameObject.activeSelf);
            // By 1.6 s in all, past the 1 s duration, the particles have died and the effect has
            // been despawned. At 0.6 s it was still active.
            EngineHost.Run(1f);
            Assert.False(effect.gameObject.activeSelf);
            Assert.False(copy.IsAlive());
        }

        [Fact]
        public void SpawnPlaysAudioAndSendsMessages()
        {
            var receiver = new GameObject("Receiver").AddComponent<Receiver>();
            var prefab = Make<SendMessageOnSpawn>(s => { s.targets = new[] { receiver.gameObject }; s.message = "Ping"; },
                null, typeof(PooledObject), typeof(AudioSource));
            prefab.GetComponent<AudioSource>().clip = Clip("pop", 1f);
            prefab.gameObject.AddComponent<PlayAudioOnSpawn>();

            PooledObject spawned = PoolManager.Instance.Spawn(prefab.GetComponent<PooledObject>());

            // One spawn delivers exactly one message to the receiver.
            Assert.Equal(1, receiver.pings);
            Assert.True(spawned.GetComponent<AudioSource>().isPlaying);
            // Only the spawned copy plays the clip; the prefab's AudioSource stays silent.
            Assert.False(prefab.GetComponent<AudioSource>().isPlaying);
        }

        [Fact]
        public void UICoinLooksNewOnEverySpawn()
        {
            var prefab = Make<UICoin>(null, null, typeof(RectTransform), typeof(Image), typeof(PooledObject)).GetComponent<PooledObject>();
            PooledObject coin = PoolManager.Instance.Spawn(prefab);
            // The coin is faded to transparent and shrunk before it is despawned. When the same
            // instance is spawned again, it must be back to white and unit scale.
            coin.GetComponent<Image>().color = new Color(1, 1, 1, 0);
            coin.transform.localScale = Vector3.one * 0.2f;
            coin.Despawn();

            Assert.Same(coin, PoolManager.Instance.Spawn(prefab));
            Assert.Equal(Color.white, coin.GetComponent<Image>().color);
            Assert.Equal(Vector3.one, coin.transform.localScale);
        }

        [Fact]
        public void AudioManagerAppliesOptionsOverAResetSourceAndPoolsIt()
        {
            AudioClip clip = Clip("jump", 1f);
            // Volume is given twice, and the later 0.25 wins over 0.5.
            AudioManager.Instance.PlayAudioClip(clip, new[] { Option.Volume(0.5f), Option.Pitch(2f), Option.Volume(0.25f), Option.Loop(true) });
            AudioSource source = Object.FindObjectsOfType<AudioSource>().Single(s => s.isPlaying);

            Assert.Same(clip, source.clip);
            Assert.Equal(0.25f, source.volume);
            Assert.Equal(2f, source.pitch);
            Assert.True(source.loop);
            Assert.False(source.playOnAwake);

            // Looping keeps the 1 s clip playing past its length.
            EngineHost.Run(1.05f);
            Assert.True(source.isPlaying);

            // At pitch 0.5 the 1 s clip lasts 2 s, so the source is still active at 1.05 s and
            // returned (inactive) by 2.05 s.
            AudioManager.Instance.PlayAudioClip(clip, Option.Pitch(0.5f));
            AudioSource slow = Object.FindObjectsOfType<AudioSource>().Single(s => s.pitch == 0.5f);
            EngineHost.Run(1.05f);
            Assert.True(slow.gameObject.activeSelf);
            EngineHost.Run(1f);
            Assert.False(slow.gameObject.activeSelf);

            AudioManager.Instance.mute = true;
            AudioManager.Instance.PlayAudioClip(clip, (Option[])null);
            // The source pooled by the slow clip is the one reused. It comes back with volume 1,
            // pitch 1 and loop off rather than its old settings, while mute follows the manager's
            // flag.
            source = slow;
            Assert.True(source.gameObject.activeSelf);
            Assert.Equal(1f, source.volume);
            Assert.Equal(1f, source.pitch);
            Assert.False(source.loop);
            Assert.True(source.mute);

            // An option built directly with the integer 1 as its volume value, instead of through
            // Option.Volume, makes PlayAudioClip throw InvalidCastException.
            Assert.Throws<System.InvalidCastException>(() => AudioManager.Instance.PlayAudioClip(clip, new[] { new Option(Option.OptionType.volume, 1) }));
        }
    }
}
