/*
 * Holds the node lists actors walk: one shared general path plus stage paths chosen by index. A
 * new ActorPath starts with one node at (0,0,10).
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PathManager : MonoBehaviour
{
    public ActorPath generalPath;
    
    public List<ActorPath> stagePaths;

    [Serializable]
    public class ActorPath
    {
        public List<Vector3> path;
        public bool editorDrawPath;
        public ActorPath()
        {
            path = new List<Vector3>();
            path.Add(Vector3.forward * 10);
            editorDrawPath = true;
        }
    }
}
