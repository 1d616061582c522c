/// <summary>
/// Carries the LevelManager to handlers of a level-loaded event, set only at construction.
/// </summary>
public class LevelLoadedEventArgs : System.EventArgs
{
	public LevelLoadedEventArgs(LevelManager levelManager) {
        LevelManager = levelManager;
    }

    public LevelManager LevelManager {
        get;
        private set;
    }
}
