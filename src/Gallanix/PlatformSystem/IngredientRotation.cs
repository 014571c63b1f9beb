/*
 * Swings the object back and forth about the z axis between -θ and +θ, looping until StopRotation.
 * The angle and the half-cycle duration are picked at random when the swing starts.
 */
using UnityEngine;
using DG.Tweening;

namespace Gallanix.PlatformSystem
{
    public class IngredientRotation : MonoBehaviour
    {
        [Range(0, 180)]
        public float angleMin;
        [Range(0, 180)]
        public float angleMax;
        public float rotationDurationMin;
        public float rotationDurationMax;

        private float maxAngle;
        private float rotationDuration;

        private void Start()
        {
            StartRotation();
        }

        public void StartRotation()
        {
            maxAngle = Random.Range(angleMin, angleMax);
            rotationDuration = Random.Range(rotationDurationMin, rotationDurationMax);

            transform.eulerAngles = new Vector3(0, 0, -maxAngle);
            // Adding 2θ from -θ reaches +θ; with θ at 20 it swings from -20 to +20 and back.
            transform.DORotate(new Vector3(0, 0, maxAngle*2), rotationDuration, RotateMode.WorldAxisAdd).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
        }
        
        public void StopRotation()
        {
            DOTween.Kill(transform);
            transform.eulerAngles = Vector3.zero;
        }
    }
}
