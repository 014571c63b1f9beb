/*
 * Fades the camera view to and from tintColor by drawing a quad over the viewport after rendering,
 * with its opacity driven by fade, which TransitionIn animates from 1 to 0 and TransitionOut from
 * 0 to 1.
 */
using System.Collections;
using UnityEngine;

namespace TelneRen.Gameplay
{
    public class FadeTransition : CameraTransitionBase
    {
        public Color tintColor;
        private float fade;

        IEnumerator OnPostRender()
        {
            yield return new WaitForEndOfFrame();            

            if (fade > 0)
            {
                // Multiplying a Color by a float scales alpha too, and SmoothStep eases the ramp:
                // at fade 0.5 the colour is (r/2, g/2, b/2, 0.5), and at fade 1 it is the opaque
                // tint.
                transitionMaterial.SetColor("_Color", new Color(tintColor.r, tintColor.g, tintColor.b, 1) * Mathf.SmoothStep(0f, 1f, fade));
                transitionMaterial.SetPass(0);

                GL.PushMatrix();
                GL.Viewport(CachedCamera.pixelRect);
                // LoadOrtho maps the viewport to 0..1, so the four vertices at the unit corners
                // cover the whole camera rect.
                GL.LoadOrtho();
                GL.LoadIdentity();

                GL.Begin(GL.QUADS);
                GL.Vertex3(1, 0, 0f);
                GL.Vertex3(1, 1, 0f);
                GL.Vertex3(0, 1, 0f);
                GL.Vertex3(0, 0, 0f);

                GL.End();



                GL.PopMatrix();
            }
        }

        public override IEnumerator TransitionIn()
        {
            yield return new WaitForEndOfFrame();
            yield return TransitionCoroutine(1, 0, transitionInDuration);
        }

        public override IEnumerator TransitionOut()
        {
            yield return new WaitForEndOfFrame();
            yield return TransitionCoroutine(0, 1, transitionOutDuration);
        }

        private IEnumerator TransitionCoroutine(float from, float to, float duration)
        {
            yield return new WaitForEndOfFrame();
            // Unscaled time keeps the fade running while Time.timeScale is 0; with a duration of 0
            // the loop is skipped and fade jumps to its end value. Halfway through a 0.5 s
            // TransitionIn, fade is 0.5.
            for (float t = 0; t < duration; t += Time.unscaledDeltaTime)
            {
                fade = Mathf.Lerp(from, to, t / duration);
                yield return null;
            }
            fade = to;
        }
    }
}
