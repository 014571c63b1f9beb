/*
 * Exercises panel, camera and button components by building each through Make, advancing the
 * engine clock with EngineHost.Step or EngineHost.Run, and asserting on the state left behind. The
 * panel tests count show and hide callbacks and check child activation, canvas-group alpha and
 * raycast blocking. The camera tests check following, shaking, and switching between fade and
 * texture transitions along with the material values each leaves. The button test checks press
 * scaling and the click sound, both while the button is interactable and after it is disabled.
 * Coroutines only advance during Step or Run, so the order of calls and steps in each test is part
 * of what it checks.
 */
using System.Collections;
using TelneRen.Gameplay;
using TelneRen.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Gallanix.Tests
{
    public class ToolkitTests : EngineTest
    {
        /// <summary>
        /// The loop sets alpha to 0 and yields at 0, 0.25, 0.5 and 0.75, stopping once alpha
        /// reaches 1. That makes a show last four frames, which gives Hide a window in which to
        /// interrupt it.
        /// </summary>
        private class FadingPanel : PanelBase
        {
            protected override IEnumerator ShowAnimation()
            {
                for (CachedCanvasGroup.alpha = 0f; CachedCanvasGroup.alpha < 1f; CachedCanvasGroup.alpha += 0.25f)
                    yield return null;
            }
        }

        /// <summary>
        /// Builds a PanelBase with a "Content" child parented under it and hands the child back so
        /// tests can see whether hiding deactivates it. The child goes through the local content
        /// because a lambda cannot capture an out parameter.
        /// </summary>
        private static PanelBase Panel(bool startsHidden, bool deactivateOnHide, out GameObject child)
        {
            GameObject content = child = new GameObject("Content");
            return Make<PanelBase>(p =>
            {
                p.startsHidden = startsHidden;
                p.deactivateOnHide = deactivateOnHide;
                content.transform.SetParent(p.transform);
            });
        }

        [Fact]
        public void PanelShowsAndHidesWithItsCallbacks()
        {
            // The panel starts hidden and deactivates on hide. The first step should therefore run
            // one complete hide, leaving the child inactive, alpha at 0 and raycasts not blocked.
            PanelBase panel = Panel(true, true, out GameObject child);
            int showStarted = 0, showEnded = 0, hideStarted = 0, hideEnded = 0;
            panel.OnShowStarted += () => showStarted++;
            panel.OnShowEnded += () => showEnded++;
            panel.OnHideStarted += () => hideStarted++;
            panel.OnHideEnded += () => hideEnded++;

            EngineHost.Step(0.1f);
            Assert.Equal((1, 1), (hideStarted, hideEnded));
            Assert.False(child.activeSelf);
            Assert.Equal(0f, panel.CachedCanvasGroup.alpha);
            Assert.False(panel.CachedCanvasGroup.blocksRaycasts);

            // Show with default arguments is expected to reactivate the child and set alpha to 1
            // immediately. Show-ended should be counted only after the next step.
            panel.Show();
            Assert.True(child.activeSelf);
            Assert.Equal(1f, panel.CachedCanvasGroup.alpha);
            Assert.Equal((1, 0), (showStarted, showEnded));
            EngineHost.Step(0.1f);
            Assert.Equal((1, 1), (showStarted, showEnded));

            // Calling Show(false) right after Hide should cancel the unfinished hide. Hide-started
            // is counted a second time but hide-ended is not, show-ended reaches 2, and the child
            // stays active.
            panel.Hide();
            panel.Show(false);
            EngineHost.Step(0.1f);
            Assert.Equal((2, 1), (hideStarted, hideEnded));
            Assert.Equal(2, showEnded);
            Assert.True(child.activeSelf);
        }

        [Fact]
        public void HidingAPanelStopsItsShowAnimation()
        {
            // The first step runs the initial hide, and Show then starts the four-frame fade,
            // which one step leaves only partway done. Hide(false) must stop that coroutine;
            // otherwise the remaining 0.5 s would carry alpha back up toward 1.
            var panel = Make<FadingPanel>(p => p.startsHidden = true);
            EngineHost.Step(0.1f);
            panel.Show();
            EngineHost.Step(0.1f);
            panel.Hide(false);
            EngineHost.Run(0.5f);
            Assert.Equal(0f, panel.CachedCanvasGroup.alpha);
        }

        [Fact]
        public void PanelThatStaysActiveOnHideKeepsItsChildren()
        {
            // The panel starts visible and stays active on hide, so one step completes one show.
            // Right after Hide(false), the child must still be active and alpha still 1.
            PanelBase panel = Panel(false, false, out GameObject child);
            int showEnded = 0;
            panel.OnShowEnded += () => showEnded++;
            EngineHost.Step(0.1f);
            Assert.Equal(1, showEnded);

            panel.Hide(false);
            Assert.True(child.activeSelf);
            Assert.Equal(1f, panel.CachedCanvasGroup.alpha);
        }

        /// <summary>
        /// Each transition gets its own material so that property writes from the fade and texture
        /// transitions can be checked separately.
        /// </summary>
        private static Material NewMaterial() => new Material(Shader.Find("Hidden/Transition"));

        /// <summary>
        /// Builds a GameCamera on an object that also has a Camera component, then attaches a fade
        /// and a texture transition with the fade selected. Both transitions take 0.5 s, so a 0.7 s
        /// run completes either one. Locals carry the transitions out because the lambda cannot
        /// assign out parameters.
        /// </summary>
        private static GameCamera Camera(Transform target, out FadeTransition fade, out TextureTransition texture)
        {
            FadeTransition fadeTransition = null;
            TextureTransition textureTransition = null;
            GameCamera camera = Make<GameCamera>(c =>
            {
                c.target = target;
                c.followSpeed = 10f;
                c.zDistance = 10f;
                c.offset = new Vector2(0f, 2f);
                fadeTransition = c.gameObject.AddComponent<FadeTransition>();
                fadeTransition.transitionId = "fade";
                fadeTransition.transitionMaterial = NewMaterial();
                // After a fade-out the test expects _Color to equal this tint with alpha 1.
                fadeTransition.tintColor = new Color(0.2f, 0.4f, 0.6f);
                fadeTransition.transitionInDuration = fadeTransition.transitionOutDuration = 0.5f;
                textureTransition = c.gameObject.AddComponent<TextureTransition>();
                textureTransition.transitionId = "texture";
                textureTransition.transitionMaterial = NewMaterial();
                textureTransition.transitionInDuration = textureTransition.transitionOutDuration = 0.5f;
                // The two textures are named so the test can tell which one is bound to
                // _TransitionTex.
                textureTransition.transitionInTexture = new RenderTexture(8, 8, 0) { name = "in" };
                textureTransition.transitionOutTexture = new RenderTexture(8, 8, 0) { name = "out" };
                textureTransition.transitionInColor = Color.white;
                textureTransition.transitionOutColor = Color.black;
                textureTransition.transitionOutCutoff = 1f;
                textureTransition.transitionInFade = 1f;
                textureTransition.transitionOutFade = 0.5f;
                c.cameraTransition = fadeTransition;
            }, null, typeof(Camera));
            fade = fadeTransition;
            texture = textureTransition;
            return camera;
        }

        [Fact]
        public void CameraFollowsItsTargetWithinTheHeightClampAndShakes()
        {
            var target = new GameObject("Player").transform;
            // With the target at y 80, the camera is expected to settle at y 65 rather than 82 (80
            // plus the 2-unit offset), so its height is capped. Its z is -10, from zDistance.
            target.position = new Vector3(5f, 80f, 0f);
            GameCamera camera = Camera(target, out _, out _);

            EngineHost.Run(3f);
            Near(new Vector3(5f, 65f, -10f), camera.transform.position);

            target.position = new Vector3(-4f, 1f, 0f);
            // After the jump, x follows the target exactly (-4), and the settled position is
            // expected to be (-4, 5.5, -10).
            camera.MoveToTargetImmediate();
            EngineHost.Run(3f);
            Vector3 settled = camera.transform.position;
            Near(new Vector3(-4f, 5.5f, -10f), settled);

            // A shake with amplitude 2 and duration 0.5 must move the camera within 2 units on the
            // next frame. After 0.6 s the camera must be back exactly at the settled position.
            camera.Shake(2f, 0.5f);
            EngineHost.Step(1f / 60f);
            Assert.NotEqual(settled, camera.transform.position);
            Assert.True(Vector3.Distance(settled, camera.transform.position) <= 2f);
            EngineHost.Run(0.6f);
            Assert.Equal(settled, camera.transform.position);

            // Clearing the transition and stepping one frame checks that the camera still updates
            // with no transition set.
            camera.cameraTransition = null;
            EngineHost.Step(1f / 60f);
        }

        [Fact]
        public void CameraTransitionsChangeTheirMaterials()
        {
            GameCamera camera = Camera(null, out FadeTransition fade, out TextureTransition texture);
            // On the first frame the texture material's _Fade already equals transitionInFade (1).
            EngineHost.Step(1f / 60f);
            Assert.Equal(1f, texture.transitionMaterial.GetFloat("_Fade"));

            // The fade-out reports IsTransitioning at once. At 0.25 s, half of its 0.5 s, the blue
            // channel is expected to be partway, between 0.05 and 0.55. By 0.65 s it has finished
            // at the tint.
            camera.StartCoroutine(camera.TransitionOutCoroutine());
            Assert.True(camera.IsTransitioning());
            EngineHost.Run(0.25f);
            Color halfway = fade.transitionMaterial.GetColor("_Color");
            Assert.InRange(halfway.b, 0.05f, 0.55f);
            EngineHost.Run(0.4f);
            Assert.False(camera.IsTransitioning());
            Assert.Equal(new Color(0.2f, 0.4f, 0.6f, 1f), fade.transitionMaterial.GetColor("_Color"));

            // An unknown id leaves the current transition in place, while a known id switches to
            // the matching component.
            camera.SetTransitionById("missing");
            Assert.Same(fade, camera.cameraTransition);
            camera.SetTransitionById("texture");
            Assert.Same(texture, camera.cameraTransition);

            // Each texture transition runs for 0.7 s, longer than its 0.5 s duration. The material
            // then holds the out or in values: texture, cutoff, fade and color.
            camera.StartCoroutine(camera.TransitionOutCoroutine());
            EngineHost.Run(0.7f);
            Material material = texture.transitionMaterial;
            Assert.Equal("out", material.GetTexture("_TransitionTex").name);
            Assert.Equal(1f, material.GetFloat("_Cutoff"));
            Assert.Equal(0.5f, material.GetFloat("_Fade"));
            Assert.Equal(Color.black, material.GetColor("_Color"));

            camera.StartCoroutine(camera.TransitionInCoroutine());
            EngineHost.Run(0.7f);
            Assert.Equal("in", material.GetTexture("_TransitionTex").name);
            Assert.Equal(0f, material.GetFloat("_Cutoff"));
            Assert.Equal(1f, material.GetFloat("_Fade"));
            Assert.Equal(Color.white, material.GetColor("_Color"));
        }

        [Fact]
        public void ButtonsScaleAndSoundOnPressOnlyWhileInteractable()
        {
            // ButtonScale is built on an object with a RectTransform and a Button, and ButtonSound
            // shares that object. The pointer handlers are called directly with an event that has
            // no EventSystem.
            var scale = Make<ButtonScale>(null, null, typeof(RectTransform), typeof(Button));
            var sound = scale.gameObject.AddComponent<ButtonSound>();
            sound.audioClip = Clip("click", 0.5f);
            var press = new PointerEventData(null);

            scale.OnPointerDown(press);
            sound.OnPointerDown(press);
            EngineHost.Run(0.2f);
            // After 0.2 s held, the scale is 1.125. The click plays through an AudioSource found
            // on the same object.
            Assert.Equal(Vector3.one * 1.125f, scale.transform.localScale);
            AudioSource source = scale.GetComponent<AudioSource>();
            Assert.Same(sound.audioClip, source.clip);
            Assert.True(source.isPlaying);

            scale.OnPointerUp(press);
            EngineHost.Run(0.2f);
            Assert.Equal(Vector3.one, scale.transform.localScale);

            // Waiting 0.5 s lets the 0.5 s clip end. A later isPlaying of false then shows the
            // disabled button did not replay the sound, rather than reflecting a clip still
            // running.
            EngineHost.Run(0.5f);
            scale.GetComponent<Button>().interactable = false;
            scale.OnPointerDown(press);
            sound.OnPointerDown(press);
            EngineHost.Run(0.2f);
            Assert.Equal(Vector3.one, scale.transform.localScale);
            Assert.False(source.isPlaying);
        }
    }
}
