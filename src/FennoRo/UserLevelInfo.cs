/*
 * Data holder for one user level: its number, name, downloads and rating, and whether the player
 * owns or downloaded it.
 */
namespace FennoRo
{
    public class UserLevelInfo
    {
        public int Number { get; set; }

        public string Name { get; set; }

        public int Downloads { get; set; }

        public int Rating { get; set; }

        public bool IsOwner { get; set; }

        public bool Downloaded { get; set; }
    }
}
