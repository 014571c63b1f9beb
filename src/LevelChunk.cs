using UnityEngine;

public class LevelChunk : MonoBehaviour
{
    public Transform entrance;

    /// <summary>
    /// -1 stays until something assigns an id; spawners read it in Awake.
    /// </summary>
    public int levelChunkId = -1;
}
