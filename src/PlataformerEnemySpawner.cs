/*
 * Holds one enemy slot inside a level chunk. When LevelChunksManager announces entry into this
 * spawner's chunk, it spawns a pooled enemy; on entry into any other chunk, it despawns it.
 * Spawners share a static set of prefabs already spawned, so each prefers a type no spawner has
 * used yet. StartBattle hands off to the enemy's PlaformingCharacter. GameManager's OnBattleEnded
 * then despawns the enemy of the spawner that fought.
 */
using TelneRen.Pooling;
using TelneRen.Utils;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class PlataformerEnemySpawner : MonoBehaviour
{
    public PooledObject[] enemyPrefabs;

    /// <summary>
    /// True while an enemy from this spawner is out; it keeps SpawnEnemy and DespawnEnemy from
    /// acting twice.
    /// </summary>
    public bool enemySpawned;
    private PooledObject spawnedEnemy;
    private UniqueRandomSequence random;
    private List<PooledObject> availableMonsters = new List<PooledObject>();
    /// <summary>
    /// Set only on the spawner whose enemy entered battle, so a battle end despawns just that
    /// enemy.
    /// </summary>
    private bool battleStarted = false;

    private int chunkId;

    /// <summary>
    /// Static, so one set is shared by every spawner. It is keyed by prefab, not by spawned
    /// instance.
    /// </summary>
    private static HashSet<PooledObject> _spawnedEnemies;
    private static HashSet<PooledObject> SpawnedEnemies
    {
        get
        {
            if (_spawnedEnemies == null)
            {
                _spawnedEnemies = new HashSet<PooledObject>();
            }
            return _spawnedEnemies;
        }
    }

    private LevelChunksManager _levelChunksManagerObj;
    private LevelChunksManager LevelChunkManagerObj
    {
        get
        {
            if (_levelChunksManagerObj == null)
            {
                GameObject levelManager = GameObject.FindWithTag("LevelManager");
                if (levelManager != null)
                {
                    _levelChunksManagerObj = levelManager.GetComponent<LevelChunksManager>();
                }
            }
            return _levelChunksManagerObj;
        }
    }

    private Gallanix.GameManager _gameManagerObj;
    private Gallanix.GameManager GameManagerObj
    {
        get
        {
            if (_gameManagerObj == null)
            {
                GameObject gameManager = GameObject.FindWithTag("GameManager");
                if (gameManager != null)
                {
                    _gameManagerObj = gameManager.GetComponent<Gallanix.GameManager>();
                }
            }
            return _gameManagerObj;
        }
    }

    private void Awake()
    {
        // Reteive the level chunk id that is assign to the level chunk by the manager
        chunkId = GetComponentInParent<LevelChunk>().levelChunkId;

        // Create a pool for each kind of enemy
        for (int i = 0; i < enemyPrefabs.Length; i++)
        {
            MonoSingleton<PoolManager>.Instance.CreatePoolForPrefab(enemyPrefabs[i]);
        }
        // Create random sequence ignoring the first enemy since its will spawn in another way
        if (random == null)
        {
            random = new UniqueRandomSequence(enemyPrefabs.Length);
            random.RemoveElement(0);
        }
    }

    #region Event Subscribe/Unsubscribe 
    private void OnEnable()
    {
        // If no object carries the tag, the spawner subscribes to nothing and never spawns on its
        // own.
        if (LevelChunkManagerObj != null)
        {
            LevelChunkManagerObj.OnChunkTeleportationEnter += HandleChunkTeleportation;
        }
        if (GameManagerObj != null)
        {
            GameManagerObj.OnBattleEnded += HandleBattleEnded;
        }
    }

    private void OnDisable()
    {
        if (LevelChunkManagerObj != null)
        {
            LevelChunkManagerObj.OnChunkTeleportationEnter -= HandleChunkTeleportation;
        }
        if (GameManagerObj != null)
        {
            GameManagerObj.OnBattleEnded -= HandleBattleEnded;
        }
    }
    #endregion

    private void OnDestroy()
    {
        // Returns the enemy to the pool when the spawner is destroyed while one is out.
        if (enemySpawned)
        {
            DespawnEnemy();
        }
    }

    public void StartBattle()
    {
        if (enemySpawned)
        {
            battleStarted = true;
            spawnedEnemy.GetComponent<PlaformingCharacter>().StartBattle();
        }
    }

    #region Custom Auxiliar Methods
    private void SpawnEnemy()
    {
        //Spawns the enemy
        if (!enemySpawned)
        {
            availableMonsters.Clear();
            // The first enemy type spawns another way, so it is never picked here.
            foreach (PooledObject monster in enemyPrefabs)
            {
                if (!SpawnedEnemies.Contains(monster) && monster != enemyPrefabs[0])
                {
                    availableMonsters.Add(monster);
                }
            }

            PooledObject monsterPrefab;
            // When every type is taken the pick is from all prefabs but the first, unless it is the
            // only one, allowing repeats.
            if (availableMonsters.Count <= 0)
            {
                // Example: with four prefabs, Min(1, 3) is 1, so the index is 1 to 3. With one
                // prefab, Min(1, 0) is 0, and index 0 is the only choice.
                monsterPrefab = enemyPrefabs[Random.Range(Mathf.Min(1, enemyPrefabs.Length - 1), enemyPrefabs.Length)];
            }
            else
            {
                monsterPrefab = availableMonsters[Random.Range(0, availableMonsters.Count)];
            }

            // Adding a prefab that is already present leaves the set unchanged.
            SpawnedEnemies.Add(monsterPrefab);

            spawnedEnemy = MonoSingleton<PoolManager>.Instance.SpawnAt(monsterPrefab, transform.position, Quaternion.identity, null, gameObject);
            // The back-reference lets the enemy pass this spawner on when its battle starts.
            spawnedEnemy.GetComponent<PlaformingCharacter>().refSpawner = this;
            enemySpawned = true;
            this.battleStarted = false;
            // The collider is on only while an enemy is out; DespawnEnemy turns it off.
            GetComponent<Collider>().enabled = true;
        }
    }

    public void DespawnEnemy()
    {
        //Despawns the enemy
        if (enemySpawned)
        {
            // The enemy may already be gone, so only a live reference is despawned; the flag is
            // cleared either way.
            if (spawnedEnemy != null)
            {
                spawnedEnemy.Despawn();
            }
            enemySpawned = false;
            //Only disable collider if gameobject is on the scene because it wont find the object is returning null
            if (this.gameObject.activeInHierarchy)
            {
                GetComponent<Collider>().enabled = false;
            }
        }
    }
    #endregion

    #region Event Handlers
    private void HandleChunkTeleportation(object sender, LevelChunksManager.ChunkTeleportationArgs args)
    {
        // Each enter message reaches every enabled, subscribed spawner, so only the ones whose
        // chunkId matches spawn.
        if (args.ChunkId == chunkId)
        {
            SpawnEnemy();
        }
        else
        {
            DespawnEnemy();
        }
    }

    private void HandleBattleEnded(object sender, System.EventArgs args)
    {
        // Battles started by other spawners leave this spawner's enemy in place.
        if (battleStarted)
        {
            battleStarted = false;
            DespawnEnemy();
        }
    }
    #endregion
}
