/*
 * Base for camera transitions: by default it renders the frame through transitionMaterial and its
 * in and out coroutines end at once, so subclasses override TransitionIn and TransitionOut to
 * animate.
 */
using TelneRen.Utils;
using UnityEngine;

namespace TelneRen.Gameplay
{
    public class CameraTransitionBase : OptimizedGameObject, ICameraTransition
    {
        public string transitionId;
        public Material transitionMaterial;

        public float transitionInDuration;
        public float transitionOutDuration;

        public virtual void OnRenderImage(RenderTexture source, RenderTexture destination)
        {

            Graphics.Blit(source, destination, transitionMaterial);
        }

        public virtual System.Collections.IEnumerator TransitionIn()
        {
            yield break;
        }

        public virtual System.Collections.IEnumerator TransitionOut()
        {
            yield break;
        }
    }
}
