/// <summary>
/// Reports whether the app moved to the front or back.
/// </summary>
public class BackgroundSwitchArgs
{
    public bool Front { get; private set; }

    public BackgroundSwitchArgs(bool front)
    {
        Front = front;
    }

}
