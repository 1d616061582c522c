using UnityEngine;

/// <summary>
/// Access to the studio's Java library on Android, whose static helpers (FlurryHelper,
/// VungleHelper, NotificationHelper, GameServices, PlayLogoIntro) the game calls.
/// </summary>
public class RalviTraLibrary
{
    private const string JavaClassName = "com.RalviTra.library.RalviTraLibrary";

    private static RalviTraLibrary _instance;
    private AndroidJavaClass _androidLibrary;

    private RalviTraLibrary()
    {
    }

    public static RalviTraLibrary Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new RalviTraLibrary();
            }
            return _instance;
        }
    }

    /// <summary>
    /// The library's main Java class, looked up on first use.
    /// </summary>
    public AndroidJavaClass AndroidLibrary
    {
        get
        {
            if (_androidLibrary == null)
            {
                _androidLibrary = new AndroidJavaClass(JavaClassName);
            }
            return _androidLibrary;
        }
    }
}
