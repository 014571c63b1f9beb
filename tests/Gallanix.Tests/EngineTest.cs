using System;
using System.IO;
using UnityEngine;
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

        protected static AudioClip Clip(string name, float seconds) =>
            AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);
    }
}
