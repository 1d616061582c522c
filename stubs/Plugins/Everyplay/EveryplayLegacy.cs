// Stand-in for the Everyplay SDK's EveryplayLegacy (SDK not available here): recording is
// unsupported, so nothing is recorded or shared.
public class EveryplayLegacy
{
    public event Everyplay.WasClosedDelegate WasClosed;

    public bool IsRecording()
    {
        return false;
    }

    public void StopRecording()
    {
    }

    public void SetMetadata(string key, object value)
    {
    }

    public void ShowSharingModal()
    {
    }
}
