using UnityEngine;

namespace Gallanix.ServerComms
{
    /// <summary>
    /// Where the game's server is; the asset lives in Resources/ServerSettings.
    /// </summary>
    public class ServerSettings : ScriptableObject
    {
        public string serverUrl;
    }
}
