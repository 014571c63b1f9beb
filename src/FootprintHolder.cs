/*
 * Drives a row of footprints: a looping coroutine glows each in list order 0.1555 s apart, then
 * pauses 2 s before the next pass, while ShowFootprintsCoroutine hides all and reveals them one by
 * one at the same interval. The loop starts in Start and via StartFootprintAnimation, and
 * HideFootprints stops the tracked loop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FootprintHolder : MonoBehaviour
{
    public List<Footprint> footprintList;
    private int footprintIndex;
    /// <summary>
    /// Shared step delay; with 5 footprints one pass takes 5 × 0.1555 ≈ 0.78 s before the 2 s
    /// pause.
    /// </summary>
    private float footprintWaitTime = 0.1555f;
    
    private Coroutine loopCoroutine;
    public bool dostuff;

    void Start()
    {
        // Stored in loopCoroutine, so HideFootprints can stop it.
        loopCoroutine = StartCoroutine(FootprintAnimationCoroutine());
    }

    void Update()
    {
        if(dostuff)
        {
            // Inspector flag that starts another glow loop on the next frame, then clears itself.
            StartCoroutine(FootprintAnimationCoroutine());
            dostuff = false;
        }
    }

    public void HideFootprints()
    {
        // Guards the case where no loop has been started.
        if(loopCoroutine != null)
        {
            StopCoroutine(loopCoroutine);
        }

        for(int i = 0; i < footprintList.Count; i++)
        {
            footprintList[i].Hide();
        }
    }

    public IEnumerator ShowFootprintsCoroutine()
    {
        HideFootprints();

        for(int i = 0; i < footprintList.Count; i++)
        {
            footprintList[i].Show();
            yield return new WaitForSeconds(footprintWaitTime);
        }
    }

    public void StartFootprintAnimation()
    {
        loopCoroutine = StartCoroutine(FootprintAnimationCoroutine());
    }

    IEnumerator FootprintAnimationCoroutine()
    {
        // Never ends by itself; it runs until stopped or until the GameObject is deactivated.
        while (true)
        {
            for(int i = 0; i < footprintList.Count; i++)
            {
                footprintList[i].GlowFootprint();
                yield return new WaitForSeconds(footprintWaitTime);
            }
            yield return new WaitForSeconds(2);
        }
    }


    
}
