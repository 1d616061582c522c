// Stand-in for UnityEngine's HideFlags (engine not available here).
namespace UnityEngine
{
    public enum HideFlags
    {
        HideAndDontSave = 13
    }
}
