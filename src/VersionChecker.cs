/*
 * Asks the game's database connection whether Version is current and maps the numeric reply to a
 * VersionState for the caller's callback. The caller's callback and its extra values ride through
 * the database call as that call's own values and are unpacked by position when the reply arrives.
 */
using FennoRo.GamePlay;

public static class VersionChecker
{
    public delegate void VersionCheckCallback(VersionState state, params object[] values);

    public const string Version = "1.1"; 

    public enum VersionState
    {
        UpdateRequired,
        Outdated,
        UpToDate,
        Failed,
    }

    public static void CheckVersion(VersionCheckCallback callback, params object[] values)
    {
        // A null callback skips the request entirely.
        if (callback != null)
        {
            GameManager.Instance.DatabaseConnection.CheckVersion(Version, DatabaseVersionCheckCallback, callback,
                values);
        }
    }

    private static void DatabaseVersionCheckCallback(bool success, object list, params object[] values)
    {
        // values[0] is the caller's callback and values[1] its original values array, in the order
        // CheckVersion hands them over; a missing callback ends the check silently.
        var checkCallback = values[0] as VersionCheckCallback;
        if (checkCallback == null)
        {
            return;
        }
        var callbackValues = values[1] as object[];
        if (!success)
        {
            checkCallback(VersionState.Failed, callbackValues);
            return;
        }
        int state;
        if (!int.TryParse(list.ToString(), out state))
        {
            checkCallback(VersionState.Failed, callbackValues);
            return;
        }
        // The reply's text is read as an integer: 0 means an update is required, 1 outdated and 2
        // up to date, while a non-number or any other value reports Failed.
        switch (state)
        {
            case 0:
                checkCallback(VersionState.UpdateRequired, callbackValues);
                break;
            case 1:
                checkCallback(VersionState.Outdated, callbackValues);
                break;
            case 2:
                checkCallback(VersionState.UpToDate, callbackValues);
                break;
            default:
                checkCallback(VersionState.Failed, callbackValues);
                break;
        }
    }
}
