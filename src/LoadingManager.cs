/*
 * Kept across scene loads, this creates the "UI/LoadingScreen" prefab from Resources as its child
 * the first time a level is requested. It then passes the level name to that prefab's
 * LoadingPanel.
 */
using Gallanix.LabSystem;
using TelneRen.Utils;
using UnityEngine;


public class LoadingManager : MonoSingleton<LoadingManager>
{
    private LoadingPanel _loadingPanel;

    private LoadingPanel LoadingPanel
    {
        get
        {
            // Unity's null check is also true after the panel object is destroyed, so a fresh one
            // gets created.
            if (_loadingPanel == null)
            {
                GameObject loadingPanel = Resources.Load<GameObject>("UI/LoadingScreen");

                GameObject loadingScreen = Instantiate(loadingPanel);
                loadingScreen.transform.SetParent(transform);
                _loadingPanel = loadingScreen.GetComponentInChildren<LoadingPanel>();
            }

            return _loadingPanel;
        }
    }


    public override void Init()
    {
        base.Init();

        DontDestroyOnLoad(gameObject);
    }

    public void LoadLevel(string levelToLoad)
    {
        LoadingPanel.LoadLevel(levelToLoad);
    }
}
