/// <summary>
/// Passes log messages and warnings straight to Unity's Debug log.
/// </summary>
public static class Debug2
{
    public static void Log(string message)
    {
        UnityEngine.Debug.Log(message);
    }

    public static void LogWarning(string message)
    {
        UnityEngine.Debug.LogWarning(message);
    }
}
