using Gallanix.ServerComms;
using TelneRen.Utils;

/// <summary>
/// Knows whether the game's server could be reached at the last check.
/// </summary>
public class ConnectivityManager : MonoSingleton<ConnectivityManager>
{
    private bool connected;

    public void CheckConnectivity()
    {
        MonoSingleton<ServerCommsManager>.Instance.Ping(answered => connected = answered);
    }

    public bool IsConnected()
    {
        return connected;
    }
}
