/*
 * Plays a run-away screen for either the player or the monster: it resets to hidden, fades in a
 * background, reveals that side's footprints one at a time, fades in that side's banner, starts
 * the footprint glow loop and pops in a reset button. TurnOff is the hidden state, applied in
 * Awake and at the start of each showing so it can replay. The panel's CanvasGroup gates
 * visibility and input, and the other side's footprints and banner are turned off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class RanAwayPanel : MonoBehaviour
{
    public Image backgroundImage;
    public FootprintHolder monsterFootprintHolder;
    public FootprintHolder playerFootprintHolder;

    public GameObject resetButton;

    public RectTransform monsterBanner;
    public RectTransform playerBanner;

    /// <summary>
    /// Needs a CanvasGroup on the same object; Awake fetches it before TurnOff uses it.
    /// </summary>
    CanvasGroup canvasGroup;

    /// <summary>
    /// Inspector flag that plays the monster version on the next frame, then clears itself.
    /// </summary>
    public bool dostuff;

    void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        TurnOff();
    }

    void Update()
    {
        if(dostuff)
        {
            StartCoroutine(ShowRanAwayCoroutine(false));
            dostuff = false;
        }
    }

    public IEnumerator ShowRanAwayCoroutine(bool player)
    {
        TurnOff();

        canvasGroup.alpha = 1f;
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
        // Fades the rendered alpha from the zero set by TurnOff to 0.95 over two seconds; the
        // one-second wait below overlaps this fade.
        backgroundImage.CrossFadeAlpha(0.95f, 2f, false);
        yield return new WaitForSeconds(1f);

        if(player)
        {
            monsterFootprintHolder.gameObject.SetActive(false);
            playerFootprintHolder.gameObject.SetActive(true);
            monsterBanner.gameObject.SetActive(false);

            // Waiting on the nested coroutine holds the banner until every footprint is shown, n ×
            // 0.1555 s for n footprints.
            yield return StartCoroutine(playerFootprintHolder.ShowFootprintsCoroutine());
            
            

            playerBanner.gameObject.SetActive(true);
            playerBanner.transform.localScale = Vector3.one;
            // Alpha starts at zero so each replay fades in from invisible; the 3 s fade is still
            // running when the glow loop starts 2 s later.
            playerBanner.GetComponent<CanvasGroup>().alpha = 0f;
            playerBanner.GetComponent<CanvasGroup>().DOFade(1f, 3f).SetEase(Ease.Linear);
            yield return new WaitForSeconds(2);
            playerFootprintHolder.StartFootprintAnimation();
        }
        else
        {
            monsterFootprintHolder.gameObject.SetActive(true);
            playerFootprintHolder.gameObject.SetActive(false);
            playerBanner.gameObject.SetActive(false);

            yield return StartCoroutine(monsterFootprintHolder.ShowFootprintsCoroutine());

            

            monsterBanner.gameObject.SetActive(true);
            monsterBanner.transform.localScale = Vector3.one;
            monsterBanner.GetComponent<CanvasGroup>().alpha = 0f;
            monsterBanner.GetComponent<CanvasGroup>().DOFade(1f, 3f).SetEase(Ease.Linear);
            yield return new WaitForSeconds(2);
            monsterFootprintHolder.StartFootprintAnimation();
        }
        

        yield return new WaitForSeconds(1);

        resetButton.SetActive(true);
        // From() grows the button from scale 0 to the scale 1 set in TurnOff, with OutBack's
        // overshoot.
        resetButton.transform.DOScale(0f, 1f).From().SetEase(Ease.OutBack);
    }

    public void TurnOff()
    {
        // Zero duration hides the background at once, ignoring time scale.
        backgroundImage.CrossFadeAlpha(0f, 0f, true);

        resetButton.SetActive(false);
        resetButton.transform.localScale = Vector3.one;

        playerBanner.gameObject.SetActive(false);
        playerFootprintHolder.gameObject.SetActive(false);
        playerFootprintHolder.HideFootprints();
        playerBanner.transform.localScale = Vector3.one;
        playerBanner.gameObject.SetActive(false);

        monsterBanner.gameObject.SetActive(true);
        monsterFootprintHolder.HideFootprints();
        monsterBanner.transform.localScale = Vector3.one;
        monsterBanner.gameObject.SetActive(false);

        // With zero alpha and no interaction or raycast blocking, clicks pass through the hidden
        // panel.
        canvasGroup.alpha = 0f;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
    }
}
