/*
 * Renders the camera into a temporary texture on each render and blits it through
 * transitionMaterial, so a shader driven by _TransitionTex, _Cutoff, _Fade and _Color draws over
 * the view. TransitionIn animates from the out settings to the in settings over
 * transitionInDuration, and TransitionOut does the reverse over transitionOutDuration. Color and
 * fade run as side coroutines only when their two ends differ, while the caller waits on the
 * cutoff tween. All tweens use unscaled time, so they still run when Time.timeScale is zero.
 */
using System;
using System.Collections;
using UnityEngine;

namespace TelneRen.Gameplay
{
	public class TextureTransition : CameraTransitionBase
	{
		public Texture transitionInTexture;
		public Color transitionInColor;
		public bool transitionInDistort;
		[Range(0, 1)]
		public float transitionInCutoff;
		[Range(0, 1)]
		public float transitionInFade;
		public Texture transitionOutTexture;
		public Color transitionOutColor;
		public bool transitionOutDistort;
		[Range(0, 1)]
		public float transitionOutCutoff;
		[Range(0, 1)]
		public float transitionOutFade;

		#region Monobehavior Functions

		/// <summary>
		/// Resets the material to the in texture with zero distortion, zero cutoff and a fade of 1.
		/// </summary>
		public void Start()
		{
			transitionMaterial.SetTexture("_TransitionTex", transitionInTexture);
			transitionMaterial.SetFloat("_Distort", 0f);
			transitionMaterial.SetFloat("_Cutoff", 0f);
			transitionMaterial.SetFloat("_Fade", 1f);
		}

		RenderTexture tempRenderTexture;

		public void OnPreRender()
		{
			// Takes a render texture the size of the camera's pixel rect with a 16-bit depth
			// buffer; OnPostRender releases it, so each render takes and returns one texture.
			tempRenderTexture =  RenderTexture.GetTemporary((int)CachedCamera.pixelRect.width, (int)CachedCamera.pixelRect.height, 16);
			CachedCamera.targetTexture = tempRenderTexture;
		}

		public void OnPostRender()
		{
			// Clearing the target sends the camera back to the screen, and a Blit with a null
			// destination then draws the captured frame through every pass (-1) of the material.
			CachedCamera.targetTexture = null;
			Graphics.Blit(tempRenderTexture, null, transitionMaterial, -1);
			RenderTexture.ReleaseTemporary(tempRenderTexture);
		}

		#endregion

		public override IEnumerator TransitionIn()
		{
			transitionMaterial.SetTexture("_TransitionTex", transitionInTexture);
			// The color tween is not waited on, and it starts from the out color, so TransitionIn
			// assumes the out state was applied last.
			if (transitionInColor != transitionOutColor)
				StartCoroutine(TransitionColor(transitionInDuration, transitionOutColor, transitionInColor));

			if (Mathf.Abs(transitionInFade - transitionOutFade) > Mathf.Epsilon)
				StartCoroutine(TransitionFade(transitionInDuration, transitionOutFade, transitionInFade));

			// Only the cutoff tween is yielded, so the caller resumes when it ends; the color and
			// fade tweens use the same duration and finish at about the same time.
			yield return TransitionCutoff(transitionInDuration, transitionOutCutoff, transitionInCutoff);
		}

		public override IEnumerator TransitionOut()
		{
			transitionMaterial.SetTexture("_TransitionTex", transitionOutTexture);
			if (transitionInColor != transitionOutColor)
				StartCoroutine(TransitionColor(transitionOutDuration, transitionInColor, transitionOutColor));

			if (Mathf.Abs(transitionInFade - transitionOutFade) > Mathf.Epsilon)
				StartCoroutine(TransitionFade(transitionOutDuration, transitionInFade, transitionOutFade));

			yield return TransitionCutoff(transitionOutDuration, transitionInCutoff, transitionOutCutoff);
		}

		/// <summary>
		/// Waits for the end of the frame, then lerps _Cutoff by unscaled elapsed time and sets the
		/// exact end value at the close. Example: with transitionTime 0.5 and 0 to 1, t = 0.25
		/// gives 0.5. With transitionTime zero or less the loop never runs and the end value is set
		/// at once.
		/// </summary>
		protected IEnumerator TransitionCutoff(float transitionTime, float from, float to)
		{
			yield return new WaitForEndOfFrame();
			for (float t = 0f; t < transitionTime; t += Time.unscaledDeltaTime)
			{
				transitionMaterial.SetFloat("_Cutoff", Mathf.Lerp(from, to, t / transitionTime));
				yield return null;
			}
			transitionMaterial.SetFloat("_Cutoff", to);
		}

		protected IEnumerator TransitionFade(float transitionTime, float from, float to)
		{
			yield return new WaitForEndOfFrame();
			for (float t = 0f; t < transitionTime; t += Time.unscaledDeltaTime)
			{
				transitionMaterial.SetFloat("_Fade", Mathf.Lerp(from, to, t / transitionTime));
				yield return null;
			}
			transitionMaterial.SetFloat("_Fade", to);
		}

		protected IEnumerator TransitionColor(float transitionTime, Color from, Color to)
		{
			yield return new WaitForEndOfFrame();
			for (float t = 0f; t < transitionTime; t += Time.unscaledDeltaTime)
			{
				float r = Mathf.Lerp(from.r, to.r, t / transitionTime);
				float g = Mathf.Lerp(from.g, to.g, t / transitionTime);
				float b = Mathf.Lerp(from.b, to.b, t / transitionTime);
				// The tweened color is built from r, g and b only, so its alpha is 1 during the
				// tween, while the final SetColor uses to with its own alpha.
				transitionMaterial.SetColor("_Color", new Color(r, g, b));
				yield return null;
			}

			transitionMaterial.SetColor("_Color", to);
		}
	}
}
