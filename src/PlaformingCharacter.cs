/*
 * Animates a pooled enemy. It starts at zero scale and grows to full size whenever the pool spawns
 * it. On StartBattle it plays a sound and grows to one and a half times its size. Two seconds
 * later it passes its MonsterData and its spawner to the GameManager.
 */
using Gallanix;
using Gallanix.BattleSystem;
using TelneRen.Spine;
using TelneRen.Pooling;
using TelneRen.Tweening;
using TelneRen.Utils;
using System.Collections;
using UnityEngine;

public class PlaformingCharacter : OptimizedGameObject
{
    public MonsterData monsterData;
    [HideInInspector]
    public PlataformerEnemySpawner refSpawner;

    private GameManager _gameManagerObj;
    /// <summary>
    /// Looked up by tag on first use and cached. While no tagged object exists it stays null, and
    /// the search repeats on the next access.
    /// </summary>
    private GameManager GameManagerObj
    {
        get
        {
            if (_gameManagerObj == null)
            {
                GameObject gameManager = GameObject.FindWithTag("GameManager");
                if (gameManager != null)
                {
                    _gameManagerObj = gameManager.GetComponent<GameManager>();
                }
            }
            return _gameManagerObj;
        }
    }

    private void Awake()
    {
        // Zero scale keeps the enemy invisible until Grow runs on spawn.
        CachedTransform.localScale = Vector3.zero;
    }

    private void OnEnable()
    {
        GetComponent<PooledObject>().OnSpawn += Grow;
    }

    private void OnDisable()
    {
        GetComponent<PooledObject>().OnSpawn -= Grow;
    }

    public void StartBattle()
    {
        CachedAudioSource.Play();
        StartCoroutine(StartBattleCoroutine());
    }

    private IEnumerator StartBattleCoroutine()
    {
        GetComponentInChildren<SpineAnimationPlayer>().Play(0, "Grow");
        StartCoroutine(TweenUtils.TweenFloat(0, 1, 2, 0, EaseType.CubicOut, OverGrowUpdate, PlayIdle));
        yield return new WaitForSeconds(2f);
        GetComponentInChildren<SpineAnimationPlayer>().Play(0, "Idle", 1, true);
        GameManagerObj.SwitchToBattle(monsterData, refSpawner);
    }

    private void OverGrowUpdate(float value)
    {
        // A value of 0 gives scale 1 and a value of 1 gives 1.5; 0.5 gives 1.25.
        CachedTransform.localScale = Vector3.one * (1 + 0.5f * value);
    }

    #region Custom Animation Calls
    private void Grow()
    {
        CachedTransform.localScale = Vector3.zero;
        GetComponentInChildren<SpineAnimationPlayer>().Play(0, "Grow");
        StartCoroutine(TweenUtils.TweenFloat(0, 1, 2, 0, EaseType.CubicOut, GrowUpdate, PlayIdle));
    }

    private void GrowUpdate(float value)
    {
        CachedTransform.localScale = Vector3.one * value;
    }

    private void PlayIdle()
    {
        GetComponentInChildren<SpineAnimationPlayer>().Play(0, "Idle", 1, true);
    }
    #endregion
}
