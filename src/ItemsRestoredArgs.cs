/// <summary>
/// Reports whether restoring earlier purchases succeeded; the value is fixed at construction.
/// </summary>
public class ItemsRestoredArgs
{
    public bool Success { get; private set; }

    public ItemsRestoredArgs(bool success)
    {
        Success = success; 
    }

}
