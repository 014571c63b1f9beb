/*
 * One footprint made of a base image and a glow image, shown or hidden together, with the glow
 * replayed on each show.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class Footprint : MonoBehaviour
{
    public Image footprint;
    public Image footprintGlow;
    /// <summary>
    /// Inspector flag that plays one glow on the next frame, then clears itself.
    /// </summary>
    public bool dostuff;

    void Update()
    {
        if(dostuff)
        {
            GlowFootprint();
            dostuff = false;
        }
    }

    public void Hide()
    {
        footprint.gameObject.SetActive(false);
        footprintGlow.gameObject.SetActive(false);
    }

    public void Show()
    {
        footprint.gameObject.SetActive(true);
        footprintGlow.gameObject.SetActive(true);
        GlowFootprint();
    }

    public void GlowFootprint()
    {
        // Alpha is zeroed first because From() runs the tween from 1 to the current value, so the
        // glow jumps to full and fades linearly to invisible over one second.
        footprintGlow.color = new Color(footprintGlow.color.r, footprintGlow.color.g, footprintGlow.color.b, 0f);
        footprintGlow.DOFade(1f, 1f).From().SetEase(Ease.Linear);
    }
}
