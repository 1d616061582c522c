/// <summary>
/// Event data with no fields, for load notifications that pass no details.
/// </summary>
public class LoadedEventArgs : System.EventArgs {

	public LoadedEventArgs() {}
}
