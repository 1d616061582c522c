/// <summary>
/// Carries the CutsceneManager to handlers of a cutscene-loaded event; it is set only by the
/// constructor.
/// </summary>
public class CutsceneLoadedEventArgs : System.EventArgs
{
	public CutsceneLoadedEventArgs(CutsceneManager cutsceneManager) {
        CutsceneManager = cutsceneManager;
    }

    public CutsceneManager CutsceneManager {
        get;
        private set;
    }
}
