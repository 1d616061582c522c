/*
 * Event arguments that carry one DialogResult value, set in the constructor and read-only to
 * callers.
 */
using RalviTra.Library.UI;

public class DialogResultEventArgs : System.EventArgs
{
    public DialogResultEventArgs(DialogResult dialogResult)
    {
        DialogResult = dialogResult;
    }

    public DialogResult DialogResult { get; private set; }
}
