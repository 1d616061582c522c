using System;

namespace RalviTra.Library.Social.Facebook
{
    /// <summary>
    /// A permission that the user may or not have granted to your application.
    /// </summary>
    [Flags]
    public enum Permissions
    {
        /// <summary>
        /// Flags combine with bitwise or, and None means nothing granted.
        /// </summary>
        None = 0,
        Email = 1 << 0,
        PublishStream = 1 << 1,
        ReadStream = 1 << 2,
        UserGroups = 1 << 3,
        UserPhotos = 1 << 4,
        /// <summary>
        /// Add new permissions as the next free bit, one shift higher.
        /// </summary>
        UserVideos = 1 << 5
    }

    public enum Gender
    {
        Unknown,
        Male,
        Female
    }
}
