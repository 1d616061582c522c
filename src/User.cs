/*
 * Holds a user's id, name and image, copied from a social platform profile or left unset by the
 * empty constructor.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class User
{
    public User()
    {
        
    }

    public User(IUserProfile profile)
    {
        UserId = profile.id;
        UserName = profile.userName;
        Image = profile.image;
    }

    public string UserId { get; set; }
    public string UserName { get; set; }
    public Texture2D Image { get; set; }
}
