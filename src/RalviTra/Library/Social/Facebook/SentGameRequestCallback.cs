namespace RalviTra.Library.Social.Facebook
{
    /// <summary>
    /// Tells whether a game request (app request) was sent; values are the ones given with the
    /// request.
    /// </summary>
    public delegate void SentGameRequestCallback(bool sent, params object[] values);
}
