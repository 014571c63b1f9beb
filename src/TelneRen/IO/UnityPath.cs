namespace TelneRen.IO
{
    /// <summary>
    /// The roots FileUtils resolves paths within.
    /// </summary>
    public enum UnityPath
    {
        ASSET_PATH,
        PERSISTANT_DATA_PATH
    }
}
