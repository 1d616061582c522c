/*
 * Singleton MonoBehaviour that links an Android Vungle helper to C# static events. Initialize
 * creates a persistent GameObject named VungleManager on first use, then fetches the helper and
 * calls its Init. PlayAd uses the stored helper directly, so it depends on Initialize having run.
 * Each public Vungle* method wraps its callback data in an argument object and raises the matching
 * event, which does nothing when no handler is subscribed.
 */
using UnityEngine;

public class VungleManager : MonoBehaviour
{
    public class CachedAdAvailableArgs
    {
        public CachedAdAvailableArgs()
        {

        }
    }

    public class WillShowAdArgs
    {
        public WillShowAdArgs()
        {

        }
    }

    public class WillCloseAdArgs
    {
        public WillCloseAdArgs(bool willShowProductSheet)
        {
            this.WillShowProductSheet = willShowProductSheet;
        }

        /// <summary>
        /// True when the closing-ad callback received exactly the text "true".
        /// </summary>
        public bool WillShowProductSheet { get; private set; }
    }

    public class WillCloseProductSheetArgs
    {
        public WillCloseProductSheetArgs()
        {

        }
    }

    public delegate void CachedAdAvailableDelegate(CachedAdAvailableArgs eventArgs);
    public delegate void WillShowAdDelegate(WillShowAdArgs eventArgs);
    public delegate void WillCloseAdDelegate(WillCloseAdArgs eventArgs);
    public delegate void WillCloseProductSheetDelegate(WillCloseProductSheetArgs eventArgs);

    public static event CachedAdAvailableDelegate CachedAdAvailableEvent;
    public static event WillShowAdDelegate WillShowAdEvent;
    public static event WillCloseAdDelegate WillCloseAdEvent;
    public static event WillCloseProductSheetDelegate WillCloseProductSheetEvent;

    // used for singleton implementation
    private static VungleManager _instance;
    /// <summary>
    /// Shared helper object; it stays null until Init runs.
    /// </summary>
    private static AndroidJavaObject _java;

    // gets the VungleManager object, creates it if necessary
    private static VungleManager Instance
    {
        get
        {
            // Unity's equality check also treats a destroyed component as null, so a new
            // GameObject is created in that case.
            if (_instance == null)
            {
                GameObject _gameObject = new GameObject("VungleManager");
                _instance = _gameObject.AddComponent<VungleManager>();

                //  DontDestroyOnLoad will prevent this object from being destroyed when loading a new Scene.
                DontDestroyOnLoad(_gameObject);
            }
            return _instance;
        }
    }

    private static void OnCachedAdAvailable(CachedAdAvailableArgs eventArgs)
    {
        if (CachedAdAvailableEvent != null)
            CachedAdAvailableEvent(eventArgs);
    }

    private static void OnWillShowAd(WillShowAdArgs eventArgs)
    {
        if (WillShowAdEvent != null)
            WillShowAdEvent(eventArgs);
    }

    private static void OnWillCloseAd(WillCloseAdArgs eventArgs)
    {
        if (WillCloseAdEvent != null)
            WillCloseAdEvent(eventArgs);
    }

    private static void OnWillCloseProductSheet(WillCloseProductSheetArgs eventArgs)
    {
        if (WillCloseProductSheetEvent != null)
            WillCloseProductSheetEvent(eventArgs);
    }

    public void Init(string appId)
    {
        // Init is an instance method but stores the helper in the static field that PlayAd reads.
        _java = RalviTraLibrary.Instance.AndroidLibrary.GetStatic<AndroidJavaObject>("VungleHelper");
        _java.Call("Init", appId);
    }

    public static void Initialize(string appId)
    {
        // Going through Instance makes sure the persistent GameObject exists before the helper is
        // initialized.
        Instance.Init(appId);
    }

    public static void PlayAd()
    {
        // Before Initialize, _java is null and this call throws.
        _java.Call("PlayAd");
    }

    public void VungleCachedAdAvailable()
    {
        OnCachedAdAvailable(new CachedAdAvailableArgs());
    }

    public void VungleWillShowAd()
    {
        OnWillShowAd(new WillShowAdArgs());
    }

    public void VungleWillCloseAd(string willShowProductSheet)
    {
        // The comparison is exact and case-sensitive, so "True" or any other text yields false.
        OnWillCloseAd(new WillCloseAdArgs(willShowProductSheet == "true"));
    }

    public void VungleWillCloseProductSheet()
    {
        OnWillCloseProductSheet(new WillCloseProductSheetArgs());
    }
}
