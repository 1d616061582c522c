// Stand-in for the Heyzap SDK's HZIncentivizedAd (SDK not available here): an ad is always
// available, and showing one reports it watched to the end at once.
public static class HZIncentivizedAd
{
    public delegate void AdDisplayListener(string state, string tag);

    private static AdDisplayListener _listener;

    public static void fetch(string tag)
    {
    }

    public static bool isAvailable(string tag)
    {
        return true;
    }

    public static void setDisplayListener(AdDisplayListener listener)
    {
        _listener = listener;
    }

    /// <summary>
    /// Reports Heyzap's states of a fully watched ad. The listener is read for each state, since
    /// a handler may replace or remove it.
    /// </summary>
    public static void show(string tag)
    {
        Report("show", tag);
        Report("incentivized_result_complete", tag);
        Report("hide", tag);
    }

    private static void Report(string state, string tag)
    {
        if (_listener != null)
        {
            _listener(state, tag);
        }
    }
}
