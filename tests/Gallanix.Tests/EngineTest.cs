using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine stand-in's statics are shared, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Gallanix.Tests
{
    /// <summary>
    /// Starts every test from a clean engine, with saved data kept in a folder of this run's own.
    /// </summary>
    public abstract class EngineTest
    {
        static EngineTest()
        {
            string folder = Path.Combine(Path.GetTempPath(), "gallanix-tests-" + Environment.ProcessId);
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("GALLANIX_PERSISTENT_DATA_PATH", folder);
        }

        protected EngineTest()
        {
            EngineHost.Reset();
            PlayerPrefs.DeleteAll();
        }

        /// <summary>
        /// Adds T to a new inactive object, lets the test set its fields, then activates it, as a
        /// scene's object wakes with its serialized values already in place.
        /// </summary>
        protected static T Make<T>(Action<T> setup = null, Transform parent = null, params Type[] extra) where T : Component
        {
            var go = new GameObject(typeof(T).Name, extra);
            go.SetActive(false);
            if (parent != null) go.transform.SetParent(parent, false);
            T component = go.AddComponent<T>();
            setup?.Invoke(component);
            go.SetActive(true);
            return component;
        }

        protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f) =>
            Assert.True(Vector3.Distance(expected, actual) <= tolerance, $"Expected {expected}, got {actual}");

        protected static FootprintHolder Trail(Transform parent)
        {
            var holder = new GameObject("Trail").AddComponent<FootprintHolder>();
            holder.transform.SetParent(parent);
            holder.footprintList = Enumerable.Range(0, 3).Select(i =>
            {
                var footprint = new GameObject("Footprint").AddComponent<Footprint>();
                footprint.transform.SetParent(holder.transform);
                footprint.footprint = new GameObject("Print").AddComponent<Image>();
                footprint.footprintGlow = new GameObject("Glow").AddComponent<Image>();
                footprint.footprint.transform.SetParent(footprint.transform);
                footprint.footprintGlow.transform.SetParent(footprint.transform);
                return footprint;
            }).ToList();
            return holder;
        }

        protected static RectTransform Banner(Transform parent)
        {
            var banner = new GameObject("Banner", typeof(RectTransform), typeof(CanvasGroup));
            banner.transform.SetParent(parent);
            return (RectTransform)banner.transform;
        }

        protected static void WireRanAwayPanel(RanAwayPanel p)
        {
            p.backgroundImage = new GameObject("Background").AddComponent<Image>();
            p.monsterFootprintHolder = Trail(p.transform);
            p.playerFootprintHolder = Trail(p.transform);
            p.resetButton = new GameObject("Reset");
            p.monsterBanner = Banner(p.transform);
            p.playerBanner = Banner(p.transform);
        }

        protected static AudioClip Clip(string name, float seconds) =>
            AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);
    }
}
