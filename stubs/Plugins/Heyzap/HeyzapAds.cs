// Stand-in for the Heyzap SDK's HeyzapAds (SDK not available here): starting does nothing.
public static class HeyzapAds
{
    public const int FLAG_NO_OPTIONS = 0;

    public static void start(string publisher_id, int options)
    {
    }
}
