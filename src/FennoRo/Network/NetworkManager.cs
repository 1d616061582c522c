/*
 * Holds one shared set of network services. The static Instance builds an AndroidCenter and three
 * managers on first use. Initialize signs in, and only a successful sign-in initializes the
 * achievement, leaderboard and challenge managers, in that order, before IsInitialized is set.
 * After a failed sign-in, Initialize can be called again.
 */
namespace FennoRo.Network
{
  public class NetworkManager
  {
    public static readonly NetworkManager Instance = new NetworkManager();
    
    private NetworkManager()
    {
      SocialCenter = new AndroidCenter();
      AchievementManager = new AchievementManager(this);
      LeaderboardManager = new LeaderboardManager(this);
      ChallengeManager = new ChallengeManager(this);
    }

    public bool IsInitialized { get; private set; }

    public ISocialCenter SocialCenter { get; private set; }

    public AchievementManager AchievementManager { get; private set; }

    public LeaderboardManager LeaderboardManager { get; private set; }

    public ChallengeManager ChallengeManager { get; private set; }

    public void Initialize()
    {
      if (IsInitialized)
        return;

      SocialCenter.AuthenticateLocalUser(UserAuthenticated);
    }

    private void UserAuthenticated(Error error)
    {
      if (error != Error.None)
        return;
      
      AchievementManager.Initialize();
      LeaderboardManager.Initialize();
      ChallengeManager.Initialize();
      IsInitialized = true;
    }
  }
}
