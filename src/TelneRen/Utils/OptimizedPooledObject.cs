/*
 * Adds a cached PooledObject to OptimizedGameObject's caches, fetched by GetComponent on first
 * read and again while it compares equal to null.
 */
using TelneRen.Pooling;

namespace TelneRen.Utils
{
    public class OptimizedPooledObject : OptimizedGameObject
    {
        private PooledObject _cachedPooledObject;

        public PooledObject CachedPooledObject
        {
            get
            {
                if (_cachedPooledObject == null)
                {
                    _cachedPooledObject = GetComponent<PooledObject>();
                }

                return _cachedPooledObject;
            }
        }
    }
}
