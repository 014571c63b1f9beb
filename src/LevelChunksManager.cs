/*
 * Keeps a list of level chunks, moves the player to a chunk's entrance and shows only that chunk.
 * A move waits 0.1 s before ActivateChunk enables the target and disables the rest. After a
 * further 0.1 s, OnChunkTeleportationEnter reports the chunk's index to listeners such as the
 * enemy spawners.
 */
using TelneRen.Extensions;
using TelneRen.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelChunksManager : MonoBehaviour
{
    public List<LevelChunk> levelChunks;
    public Transform player;

    public UniqueRandomSequence randomSequence;


    public EventHandler<ChunkTeleportationArgs> OnChunkTeleportationEnter;
    public EventHandler<ChunkTeleportationArgs> OnChunkTeleportationExit;

    public class ChunkTeleportationArgs : EventArgs
    {
        public readonly int ChunkId;

        public ChunkTeleportationArgs(int chunkId)
        {
            ChunkId = chunkId;
        }
    }

    private int currentChunk;

    public int CurrentChunk
    {
        get
        {
            return currentChunk;
        }
        private set
        {
            currentChunk = value;
        }
    }

    private void Awake()
    {
        // Each chunk's id is its index, set before the spawners inside it read it.
        for (int i = 0; i < levelChunks.Count; i++)
        {
            levelChunks[i].levelChunkId = i;
        }
    }

    private void Start()
    {
        // MovePlayerToRandomChunk and MovePlayerToChunk(int) both use this sequence, so neither
        // may run before Start.
        randomSequence = new UniqueRandomSequence(levelChunks.Count);
    }

    public void MovePlayerToRandomChunk()
    {
        int randomChunkId = randomSequence.NextValue;
        // The player is placed at the entrance before the chunk is active.
        this.player.position = levelChunks[randomChunkId].entrance.transform.position;
        StartCoroutine(DelayedChunkActivation(0.1f, randomChunkId));
    }

    public void MovePlayerToChunk(int chunkId)
    {
        randomSequence.RemoveElement(chunkId);
        this.player.position = levelChunks[chunkId].entrance.transform.position;
        StartCoroutine(DelayedChunkActivation(0.1f, chunkId));
    }

    public void MovePlayerToChunk(LevelChunk chunk)
    {
        // IndexOf returns -1 for a chunk that is not in the list, so that chunk is logged instead
        // of moved to.
        int chunkIndex = levelChunks.IndexOf(chunk);

        if (chunkIndex <= -1)
        {
            Debug.LogWarning("Chunk " + chunk + " was no found in the manager's chunk list");
        }
        else
        {
            MovePlayerToChunk(chunkIndex);
        }
    }

    private IEnumerator DelayedChunkActivation(float delay, int activeChunkId)
    {
        yield return new WaitForSeconds(delay);
        ActivateChunk(activeChunkId);
    }

    private IEnumerator DelayedChunkMessage(float delay, int activeChunkId)
    {
        yield return new WaitForSeconds(delay);
        OnChunkTeleportationEnter.SafeInvoke(this, new ChunkTeleportationArgs(activeChunkId));
    }

    /// <summary>
    /// Enabling a chunk runs its objects' OnEnable at once. Spawners inside it are therefore
    /// subscribed before the delayed enter message fires.
    /// </summary>
    public void ActivateChunk(int activeChunkId)
    {
        // An id outside the list's range leaves every chunk disabled, though CurrentChunk still
        // takes that value.
        CurrentChunk = activeChunkId;
        for (int i=0; i < levelChunks.Count; i++)
        {
            if(i == activeChunkId)
            {
                levelChunks[i].gameObject.SetActive(true);
            }
            else
            {
                levelChunks[i].gameObject.SetActive(false);
            }
        }

        StartCoroutine(DelayedChunkMessage(0.1f, activeChunkId));
    }
}
