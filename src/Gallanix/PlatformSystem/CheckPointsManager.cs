/*
 * Keeps one saved checkpoint per scene in the session data and restores it when the level starts.
 * SaveCheckPoint, called by CheckPoint triggers, stores the scene name, the LevelChunksManager's
 * current chunk and the checkpoint id. LoadLastCheckPoint activates that chunk and moves the
 * player above the matching CheckPoint, or sends the player to chunk 0 when the scene has no
 * entry. The LevelChunksManager is found lazily on the object tagged LevelManager, and
 * currentChunk follows its teleport event.
 */
using DG.Tweening;
using UnityEngine;
using TelneRen.UserInput;
using TelneRen.Utils;
using UnityEngine.SceneManagement;
using System;

namespace Gallanix.PlatformSystem
{
	public class CheckPointsManager : MonoBehaviour
	{
	    public CheckPoint[] checkpoints;
	    public int currentChunk;

	    private LevelChunksManager _levelChunksManagerObj;

	    #region Properties

	    private LevelChunksManager LevelChunkManagerObj
	    {
	        get {
	            // Retries the tag lookup on every access until a LevelChunksManager is found, so a
	            // missing manager yields null here rather than an error.
	            if (_levelChunksManagerObj == null)
	            {
	                GameObject levelChunkManagerObjTag = GameObject.FindWithTag("LevelManager");
	                if (levelChunkManagerObjTag != null)
	                {
	                    // Try to get script from tag
	                    _levelChunksManagerObj = levelChunkManagerObjTag.GetComponent<LevelChunksManager>();
	                }
	            }
	            return _levelChunksManagerObj;
	        }

	    }
	    #endregion	
	
	    void Start ()
	    {
	        LoadLastCheckPoint();
	    }

	    void OnEnable ()
	    {
            // Subscribes only if the manager is found at enable time; otherwise currentChunk
            // changes only when a checkpoint is saved.
            if (LevelChunkManagerObj != null)
                LevelChunkManagerObj.OnChunkTeleportationEnter += HandleChunkEnter;
	    }

	    void OnDisable ()
	    {
	        if (LevelChunkManagerObj != null)
	            LevelChunkManagerObj.OnChunkTeleportationEnter -= HandleChunkEnter;
	    }

	    public void SaveCheckPoint(int id)
	    {
	        Debug.Log("Saving Checkpoint " + id);
	        // The saved chunk is read from the LevelChunksManager, so it must be reachable when a
	        // checkpoint is saved.
	        currentChunk = LevelChunkManagerObj.CurrentChunk;
            // Overwrites any existing entry, so each scene keeps only its latest checkpoint,
            // whatever its id.
            if(MonoSingleton<SaveStateManager>.Instance.PlayerSessionData.checkPointDict.ContainsKey(SceneManager.GetActiveScene().name))
            {
                MonoSingleton<SaveStateManager>.Instance.PlayerSessionData.checkPointDict[SceneManager.GetActiveScene().name] = new SaveStateManager.CheckpointInfo(SceneManager.GetActiveScene().name, LevelChunkManagerObj.CurrentChunk, id);
            }
            else
            {
                MonoSingleton<SaveStateManager>.Instance.PlayerSessionData.checkPointDict.Add(SceneManager.GetActiveScene().name, new SaveStateManager.CheckpointInfo(SceneManager.GetActiveScene().name, LevelChunkManagerObj.CurrentChunk, id));
            }
        }

	    public void LoadLastCheckPoint()
        {
            // Scenes without "Level" in their name never restore a checkpoint or move the player.
            if (!SceneManager.GetActiveScene().name.Contains("Level"))
                return;
	        if (MonoSingleton<SaveStateManager>.Instance.PlayerSessionData.checkPointDict.ContainsKey(SceneManager.GetActiveScene().name))
	        {
	            SaveStateManager.CheckpointInfo checkpointInfo =
	                MonoSingleton<SaveStateManager>.Instance.PlayerSessionData.checkPointDict[
	                    SceneManager.GetActiveScene().name];
                Debug.Log("Activate Chunk, Load Last Checkpoint");
                LevelChunkManagerObj.ActivateChunk(checkpointInfo.chunkIndex);
	            int checkPointId = checkpointInfo.checkPointId;
	            // There is no break: if several checkpoints share the id the player ends at the
	            // last one, and if none match the chunk is activated but the player is not moved.
	            for (int i = 0; i < checkpoints.Length; i++)
	            {
	                if (checkPointId == checkpoints[i].id)
	                {
	                    MovePlayerToCheckpoint(checkpoints[i]);
	                }
	            }
	        }
	        else
	        {
	            LevelChunkManagerObj.MovePlayerToChunk(0);
	        }

	    }

	    private void MovePlayerToCheckpoint(CheckPoint checkPoint)
	    {
	        Debug.Log("Loading Checkpoint " + checkPoint.id);
	        GameObject player = GameObject.FindGameObjectWithTag("Player");
            if (player != null)
	        {
	            player.GetComponent<Player>().WakeUp();
                
	            // Overrides the ground snap done by WakeUp, placing the player 6 units above the
	            // checkpoint; the wake-up animation still follows after its delay.
	            player.GetComponent<Player>().CachedTransform.position = checkPoint.transform.position + Vector3.up * 6;
            }
        }

        #region Event Handlers
        void HandleChunkEnter(object sender, LevelChunksManager.ChunkTeleportationArgs args)
        {

            currentChunk = args.ChunkId;
        }
        #endregion
    }
}
