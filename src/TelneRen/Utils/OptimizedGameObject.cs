/*
 * Lets callers reach a GameObject's common components without calling GetComponent on each read.
 * Each property hands its own backing field to Cached, which fills the field on first use and
 * returns it after that.
 */
using UnityEngine;

namespace TelneRen.Utils
{
    /// <summary>
    /// Caches the components it is asked for, fetched on first access.
    /// </summary>
    public class OptimizedGameObject : MonoBehaviour
    {
        private Transform _cachedTransform;
        private RectTransform _cachedRectTransform;
        private AudioSource _cachedAudioSource;
        private Camera _cachedCamera;
        private CharacterController _cachedCharacterController;
        private Rigidbody _cachedRigidbody;
        private Collider _cachedCollider;

        public Transform CachedTransform => Cached(ref _cachedTransform);
        public RectTransform CachedRectTransform => Cached(ref _cachedRectTransform);
        public AudioSource CachedAudioSource => Cached(ref _cachedAudioSource);
        public Camera CachedCamera => Cached(ref _cachedCamera);
        public CharacterController CachedCharacterController => Cached(ref _cachedCharacterController);
        public Rigidbody CachedRigidbody => Cached(ref _cachedRigidbody);
        public Collider CachedCollider => Cached(ref _cachedCollider);

        /// <summary>
        /// Taking the field by ref lets one generic method fill whichever field the calling
        /// property names.
        /// </summary>
        private T Cached<T>(ref T cache) where T : Component
        {
            // Unity's == treats a destroyed component as null, so a missing or destroyed component
            // is looked up again on each read.
            if (cache == null)
            {
                cache = GetComponent<T>();
            }

            return cache;
        }
    }
}
