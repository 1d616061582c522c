/*
 * Event arguments that report whether a Facebook login succeeded; the flag is fixed at
 * construction.
 */
namespace RalviTra.Library.Social.Facebook
{
    public class FacebookLoginResponseEventArgs : System.EventArgs
    {
        public FacebookLoginResponseEventArgs(bool success)
        {
            Success = success;
        }

        public bool Success { get; private set; }
    }
}
