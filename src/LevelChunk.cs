using UnityEngine;

public class LevelChunk : MonoBehaviour
{
    public Transform entrance;

    /// <summary>
    /// LevelChunksManager sets it to the chunk's index in its Awake; spawners read it in theirs.
    /// </summary>
    public int levelChunkId = -1;
}
