using UnityEngine;

namespace TelneRen.Utils
{
    /// <summary>
    /// Smoothly damps value toward targetValue; speed is the inverse of the smoothing time.
    /// </summary>
    public class Vector3SDInterpolator
    {
        public Vector3 targetValue;

        private readonly float speed;
        private Vector3 currentValue;
        private Vector3 velocity;
        private int lastFrame = -1;

        public Vector3SDInterpolator(float speed)
        {
            this.speed = speed;
        }

        /// <summary>
        /// Sets value and target at once, with no motion left.
        /// </summary>
        public Vector3 instantValue
        {
            set
            {
                currentValue = value;
                targetValue = value;
                velocity = Vector3.zero;
            }
        }

        /// <summary>
        /// Advances once per frame, over Time.deltaTime, on its first read in that frame.
        /// </summary>
        public Vector3 value
        {
            get
            {
                if (lastFrame != Time.frameCount)
                {
                    lastFrame = Time.frameCount;
                    currentValue = Vector3.SmoothDamp(currentValue, targetValue, ref velocity, 1f / speed, Mathf.Infinity, Time.deltaTime);
                }

                return currentValue;
            }
        }
    }
}
