using System.Globalization;
using RalviTra.Library.Databases;
using RalviTra.Library.Localization;
using RalviTra.Library.Social.Facebook;
using FennoRo.Network;

namespace FennoRo.GamePlay
{
    /// <summary>
    /// Converts a running star total into ranks, where each rank costs more stars every five ranks,
    /// and pays coins for each rank gained.
    /// </summary>
    public static class RankManager
    {
        public delegate void RankUpDelegate(RankUpArgs eventArgs);
        public static event RankUpDelegate RankUpEvent;
        
        private const int BaseStarsForRankUp = 3;
        private const int RanksBetweenIncrements = 5;
        private const int StarIncrementForRankUp = 1;

        private const int BaseRewardCoins = 500;
        private const int RankMultiplier = 1;

        #region Properties
        private static int _totalStars;
        public static int TotalStars
        {
            get { return _totalStars; }
            set
            {
                // Only increases are accepted, so lower or equal values are ignored and the total
                // never drops through this setter.
                if (value > _totalStars)
                {
                    _totalStars = value;
                    if (YetiFacebook.IsLoggedIn)
                    {
                        GameManager.Instance.DatabaseConnection.UpdateRank(FacebookTF.Instance.CurrentUserId, _totalStars, DatabaseCallback);
                    }
                    // The rank is recomputed after the online save request is sent, so the rank-up
                    // reward and event follow the new total locally.
                    CurrentRank = GetRankForTotalStars(_totalStars, out _currentStars);
                    
                }
            }
        }

        private static int _currentRank;
        public static int CurrentRank 
        {
            get { return _currentRank; }
            private set
            {
                if (value > _currentRank)
                {
                    // A multi-rank jump is stored in one step, so the reward is paid once, for the
                    // final rank only.
                    _currentRank = value;

                    if (YetiFacebook.IsLoggedIn)
                    {

                        // Takes the first letter of the last name; an empty last name would make
                        // Substring throw before the reward is paid.
                        string nameWithLastName = FacebookTF.Instance.CurrentUserData.FirstName + " " +
                                                  FacebookTF.Instance.CurrentUserData.LastName.Substring(0, 1) + ".";

                        string notificationMessage = Localization.Instance.GetLocalizedString("other_rank_notification",
                            nameWithLastName, _currentRank.ToString(CultureInfo.InvariantCulture));
                        //Send push notification
                        GameManager.Instance.DatabaseConnection.SendPushNNotification(notificationMessage,
                            FacebookTF.Instance.FriendIdsWithApp);
                    }

                    // Reward scales with the new rank, e.g. reaching rank 4 pays 500 * 4 = 2000
                    // coins.
                    var reward = BaseRewardCoins * (CurrentRank * RankMultiplier);
                    GameManager.Instance.Inventory.AvailableCoins += reward;
                    OnRankUp(new RankUpArgs(_currentRank, reward));
                }
            }
        }

        private static int _currentStars;
        public static int CurrentStars { get { return _currentStars; } }
        #endregion

        private static void OnRankUp(RankUpArgs eventArgs)
        {
            var handler = RankUpEvent;
            if (handler != null) handler(eventArgs);
        }

        private static void FacebookLoggedIn(FacebookTF facebook, LogInEventArgs eventArgs)
        {
            // A null argument marks the direct call from SetTotalStarsFromSave; only a real
            // sign-in event unsubscribes, so the handler runs once per subscription.
            if (eventArgs != null)
            {
                YetiFacebook.LoggedInEvent -= FacebookLoggedIn;
                if (!eventArgs.Success) return;
            }
            GameManager.Instance.DatabaseConnection.UpdateRank(facebook.CurrentUserId, _totalStars, DatabaseCallback);
        }

        private static void DatabaseCallback(bool success, object stars, params object[] values)
        {
            // Writes the server's star count straight to the fields, skipping the increase check,
            // the reward and the rank-up event.
            if (!success) return;
            int currentStars;
            if(!int.TryParse(stars.ToString(), out currentStars)) return;
            _totalStars = currentStars;
            _currentRank = GetRankForTotalStars(_totalStars, out _currentStars);
        }

        /// <summary>
        /// Restores saved progress without paying rewards, then syncs now if signed in or waits for
        /// the next sign-in.
        /// </summary>
        public static void SetTotalStarsFromSave(int totalStars)
        {
            _totalStars = totalStars;
            _currentRank = GetRankForTotalStars(_totalStars, out _currentStars);

            if (YetiFacebook.IsLoggedIn)
            {
                FacebookLoggedIn(FacebookTF.Instance, null);
            }
            else
            {
                YetiFacebook.LoggedInEvent += FacebookLoggedIn;
            }
        }

        /// <summary>
        /// The amount of stars needed to get the next rank from the current rank we are at.
        /// </summary>
        /// <param name="rank">The rank we want to know how many more stars it takes to get the next rank from</param>
        /// <returns>The amount of stars needed for the next rank, we might even have that many stars if we already have them</returns>
        public static int GetStarsNeededForNextRank(int rank)
        {
            // Integer division steps the cost every five ranks: ranks 0-4 need 3 stars, ranks 5-9
            // need 4.
            return BaseStarsForRankUp + ((rank / RanksBetweenIncrements) * StarIncrementForRankUp);
        }

        /// <summary>
        /// The current rank we should have with the total amount of stars we have
        /// </summary>
        /// <param name="totalStars">How many stars we want to convert to a rank</param>
        /// <returns>The rank we should have with these total stars</returns>
        public static int GetRankForTotalStars(int totalStars)
        {
            int leftover;
            return GetRankForTotalStars(totalStars, out leftover);
        }

        /// <summary>
        /// The current rank we should have with the total amount of stars we have
        /// </summary>
        /// <param name="totalStars">How many stars we want to convert to a rank</param>
        /// <param name="leftoverStars">The amount of stars we have left after the rank have been gotten</param>
        /// <returns>The rank we should have with these total stars</returns>
        public static int GetRankForTotalStars(int totalStars, out int leftoverStars)
        {
            int rank = 0;
            var starsNeeded = GetStarsNeededForNextRank(rank);
            // Spends stars rank by rank, e.g. 17 stars gives rank 5 with 2 left (5 * 3 = 15). A
            // zero or negative total gives rank 0.
            while (starsNeeded <= totalStars)
            {
                rank++;
                totalStars -= starsNeeded;
                starsNeeded = GetStarsNeededForNextRank(rank);
            }
            leftoverStars = totalStars;
            return rank;
        }
    }

    public class RankUpArgs
    {


        public RankUpArgs(int newRank, int reward)
        {
            NewRank = newRank;
            RewardCoins = reward;
        }
        public int NewRank { get; private set; }
        public int RewardCoins { get; private set; }
    }
}
