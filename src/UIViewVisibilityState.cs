/// <summary>
/// Visibility lifecycle of a view, including the transitional appearing and disappearing states.
/// </summary>
public enum UIViewVisibilityState
{
    Hidden,
    Appearing,
    Visible,
    Disappearing,
}
