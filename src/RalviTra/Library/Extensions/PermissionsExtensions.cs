using RalviTra.Library.Social.Facebook;

namespace RalviTra.Library.Extensions
{
    public static class PermissionsExtensions
    {
        /// <summary>
        /// True when every bit of flag is set in permissions.
        /// </summary>
        public static bool IsSet(this Permissions permissions, Permissions flag)
        {
            return (permissions & flag) == flag;
        }
    }
}
