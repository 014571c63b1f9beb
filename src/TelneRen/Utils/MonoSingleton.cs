using UnityEngine;

namespace TelneRen.Utils
{
    /// <summary>
    /// One instance per type: Instance finds the scene's one or makes one. Init runs once, from Awake,
    /// and keeps a root instance across scene loads; subclasses override it and call base.Init().
    /// </summary>
    public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
    {
        private static T instance;
        private bool initialized;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<T>();

                    if (instance == null)
                    {
                        instance = new GameObject(typeof(T).Name).AddComponent<T>();
                    }
                }

                return instance;
            }
        }

        protected virtual void Awake()
        {
            if (instance == null)
            {
                instance = (T)this;
            }

            if (!initialized)
            {
                initialized = true;
                Init();
            }
        }

        public virtual void Init()
        {
            if (transform.parent == null)
            {
                DontDestroyOnLoad(gameObject);
            }
        }
    }
}
