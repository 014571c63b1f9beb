/*
 * Serves level chunks from an inspector-filled list, picking each index from a
 * UniqueRandomSequence that Start builds to match the list's count.
 */
using System.Collections.Generic;
using TelneRen.Utils;
using UnityEngine;

public class CupTransporter : MonoBehaviour
{
    public UniqueRandomSequence randomSequence;
    public List<LevelChunk> chunks;
    
    // Start is called before the first frame update
    void Start()
    {
        randomSequence = new UniqueRandomSequence(chunks.Count);
    }
    
    public LevelChunk GetRandomChunk()
    {
        return chunks[randomSequence.NextValue];
    }
}
