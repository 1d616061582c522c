// Stand-in for the VidCoin SDK's VidCoin (SDK not available here): a video is always available,
// and playing one reports it completed at once.
using System;
using System.Collections.Generic;

public static class VidCoin
{
    public enum VCStatusCode
    {
        CANCELED,
        COMPLETED,
        ERROR
    }

    public static readonly List<Action<Dictionary<string, object>>> OnViewDidDisappear =
        new List<Action<Dictionary<string, object>>>();

    public static bool VideoIsAvailableForPlacement(string placementCode)
    {
        return true;
    }

    /// <summary>
    /// Calls every OnViewDidDisappear handler with the completed status. Handlers may remove
    /// themselves, so a copy of the list is walked.
    /// </summary>
    public static void PlayAdForPlacementCode(string placementCode, bool enableSound)
    {
        Dictionary<string, object> viewInfo = new Dictionary<string, object>
        {
            { "statusCode", VCStatusCode.COMPLETED }
        };
        foreach (Action<Dictionary<string, object>> handler in OnViewDidDisappear.ToArray())
        {
            handler(viewInfo);
        }
    }
}
