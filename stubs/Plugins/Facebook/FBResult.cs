// Stand-in for the Facebook Unity SDK's FBResult (SDK not available here).
public class FBResult
{
    public FBResult(string text, string error = null)
    {
        Text = text;
        Error = error;
    }

    public string Error { get; private set; }

    public string Text { get; private set; }
}
