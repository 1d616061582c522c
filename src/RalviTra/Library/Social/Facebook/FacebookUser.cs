namespace RalviTra.Library.Social.Facebook
{
    /// <summary>
    /// A Facebook user's public profile as the game shows it.
    /// </summary>
    public class FacebookUser
    {
        public FacebookUser(long userId, string firstName, string lastName, Gender gender, string thumbnailUrl, string profileUrl, bool hasAppInstalled)
        {
            UserId = userId;
            FirstName = firstName;
            LastName = lastName;
            Gender = gender;
            ThumbnailUrl = thumbnailUrl;
            HasAppInstalled = hasAppInstalled;
        }

        public long UserId { get; private set; }

        public string FirstName { get; private set; }

        public string LastName { get; private set; }

        public Gender Gender { get; private set; }

        /// <summary>
        /// The URL of the profile picture (with scheme), or null when unknown.
        /// </summary>
        public string ThumbnailUrl { get; private set; }

        /// <summary>
        /// True when the user plays the game too.
        /// </summary>
        public bool HasAppInstalled { get; private set; }
    }
}
