namespace RalviTra.Library.Databases
{
    /// <summary>
    /// Tells whether a database call succeeded; values are the ones given with the call.
    /// </summary>
    public delegate void DatabaseCallback(bool success, params object[] values);

    /// <summary>
    /// Tells whether a database call succeeded and hands over the data it returned (null on a
    /// failure); values are the ones given with the call.
    /// </summary>
    public delegate void DatabaseWithResponse(bool success, object response, params object[] values);
}
