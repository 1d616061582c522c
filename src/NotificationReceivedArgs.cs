/// <summary>
/// Empty payload with no members; unlike the other argument classes here, it does not derive from
/// EventArgs.
/// </summary>
public class NotificationReceivedArgs
{
	public NotificationReceivedArgs()
	{
	}
}
