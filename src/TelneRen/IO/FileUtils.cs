/*
 * Each method joins the relative path to the root chosen by UnityPath with Path.Combine and hands
 * the result to System.IO.
 */
using System.IO;
using UnityEngine;

namespace TelneRen.IO
{
    /// <summary>
    /// File and folder operations on paths relative to one of Unity's roots.
    /// </summary>
    public static class FileUtils
    {
        public static string GetRootPath(UnityPath root)
        {
            // Any value other than ASSET_PATH maps to the persistent data path.
            return root == UnityPath.ASSET_PATH ? Application.dataPath : Application.persistentDataPath;
        }

        public static bool FolderExistsWithinPath(UnityPath root, string path)
        {
            return Directory.Exists(Path.Combine(GetRootPath(root), path));
        }

        public static void CreateFolderWithinPath(UnityPath root, string path)
        {
            Directory.CreateDirectory(Path.Combine(GetRootPath(root), path));
        }

        public static bool FileExistsWithinPath(UnityPath root, string path)
        {
            return File.Exists(Path.Combine(GetRootPath(root), path));
        }

        public static void CreateFileWithinPath(UnityPath root, string path)
        {
            // File.Create returns an open stream, and disposing it closes the file at once,
            // leaving it empty; an existing file is emptied as well.
            File.Create(Path.Combine(GetRootPath(root), path)).Dispose();
        }

        public static void WriteFileWithinPath(UnityPath root, string path, string data)
        {
            // Creates the file or overwrites it, but the folder must already exist.
            File.WriteAllText(Path.Combine(GetRootPath(root), path), data);
        }
    }
}
