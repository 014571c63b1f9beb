/*
 * Runs a loading screen around an asynchronous scene load. LoadLevel starts the coroutine only
 * when no load is running. The coroutine optionally saves locally, fades the panel in, loads the
 * scene while driving the slider, holds at full, then fades out and clears the busy flag. Update
 * keeps cycling the loading-animation sprites every frame, independently of the load.
 */
using DG.Tweening;
using TelneRen.UI;
using TelneRen.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingPanel : PanelBase
{
    public Slider loadingSlider;
    public GameObject textHolder;
    public Image loadingAnimationImage;
    public List<Sprite> loadingAnimSpriteList;
    public float loadingAnimFrameDuration;
    /// <summary>
    /// Set by LoadLevel and cleared only at the very end of the coroutine, after the fade-out, so a
    /// LoadLevel call made during the fade is ignored.
    /// </summary>
    bool loading;
    bool saveComplete;
    float loadingAnimTimer;
    int loadingAnimIndex;

    public void LoadLevel(string levelToLoad)
    {
        if (!loading)
        {
            loading = true;
            StartCoroutine(LoadLevelCoroutine(levelToLoad));

        }
    }

    void Update()
    {
        loadingAnimTimer -= Time.deltaTime;
        if (loadingAnimTimer <= 0)
        {
            loadingAnimationImage.sprite = loadingAnimSpriteList[loadingAnimIndex];

            // Wraps around the sprite list; with 4 sprites the frames run 0, 1, 2, 3, 0, and so
            // on.
            loadingAnimIndex = (loadingAnimIndex + 1) % loadingAnimSpriteList.Count;
            loadingAnimTimer = loadingAnimFrameDuration;
        }
    }

    IEnumerator LoadLevelCoroutine(string levelToLoad)
    {
        // The local save happens only for scene names containing "Level-" and only while
        // connected.
        if (levelToLoad.Contains("Level-") && MonoSingleton<ConnectivityManager>.Instance.IsConnected())
        {
            MonoSingleton<SaveStateManager>.Instance.SaveLocally(true);
        }
        Show();
        textHolder.SetActive(false);
        CachedCanvasGroup.alpha = 0;
        CachedCanvasGroup.DOFade(1, 0.5f);
        CachedCanvasGroup.blocksRaycasts = true;
        textHolder.SetActive(true);
        yield return new WaitForSeconds(0.5f);

        AsyncOperation async = SceneManager.LoadSceneAsync(levelToLoad);
        // The progress of Unity's async load stops at about 0.9 until the scene activates, so the
        // loop exits just past 0.89 and the slider is then set to 1 by hand.
        while (async.progress <= 0.89f)
        {
            loadingSlider.value = async.progress;
            yield return null;
        }
        loadingSlider.value = 1f;

        // Uses real time so this one-second hold is not affected by Time.timeScale, unlike the
        // scaled waits around it.
        yield return new WaitForSecondsRealtime(1f);

        CachedCanvasGroup.DOFade(0, 0.5f);
        yield return new WaitForSeconds(0.5f);
        CachedCanvasGroup.alpha = 0;
        CachedCanvasGroup.blocksRaycasts = false;
        loading = false;
    }
}
