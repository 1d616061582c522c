// Stand-in for the Facebook Unity SDK's delegates and HttpMethod (SDK not available here).
namespace Facebook
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate(FBResult result);

    public enum HttpMethod
    {
        GET,
        POST
    }
}
