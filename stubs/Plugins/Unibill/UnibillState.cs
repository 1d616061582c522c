// Stand-in for the Unibill plug-in's UnibillState (plug-in not available here).
public enum UnibillState
{
    SUCCESS,
    CRITICAL_ERROR
}
