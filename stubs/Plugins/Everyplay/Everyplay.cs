// Stand-in for the Everyplay SDK's Everyplay (SDK not available here): recording is unsupported.
public static class Everyplay
{
    public delegate void WasClosedDelegate();

    private static readonly EveryplayLegacy _sharedInstance = new EveryplayLegacy();

    public static event WasClosedDelegate WasClosed;

    /// <summary>
    /// The SDK's older instance interface.
    /// </summary>
    public static EveryplayLegacy SharedInstance
    {
        get { return _sharedInstance; }
    }

    public static bool IsSupported()
    {
        return false;
    }

    public static bool IsRecording()
    {
        return false;
    }

    public static void StartRecording()
    {
    }

    public static void StopRecording()
    {
    }
}
