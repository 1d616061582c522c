/*
 * Drives the end-of-level screen: on each Show it resets its widgets, requests the friend and
 * world leaderboards, and queues the feedback cards earned in the level. On the first showing for
 * a level, Update then counts score, coins and play time up before the card list appears.
 * Animation events chain the rest: "BigStatsInPlace" starts the counters or shows the list, and
 * the card events "CardListIn", "CardInPlace" and "CardFinished" walk _cardIndex through _cardList
 * one card at a time. Leaderboard callbacks arrive asynchronously and rebuild the score cards from
 * cached lists, merging in the player's own best score, while the missions view is shown, hidden
 * and slid around in step with this one.
 */
#region Using Statements
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RalviTra.Library;
using RalviTra.Library.Audio;
using RalviTra.Library.Extensions;
using RalviTra.Library.Localization;
using RalviTra.Library.Social.Facebook;
using FennoRo.GamePlay;
using FennoRo.Network;
using UnityEngine;
#endregion

/// <summary>
/// The Level End screen.
/// </summary>
public class LevelEndView : NGUIView
{
	/// <summary>
	/// Pairs a numeric user id with a score so the player's own entry and the leaderboard entries
	/// can be merged and sorted in one list.
	/// </summary>
	private class FacebookScore
	{
		public long FacebookId { get; set; }

		public int Score { get; set; }
	}

	/// <summary>
	/// Selects which leaderboard container and tab ShowActiveLeaderboardTab highlights; the
	/// default, Friends, holds until a tab is clicked.
	/// </summary>
	private enum LeaderBoardOption
	{
		Friends,
		World
	}

    #region Constants
    /// <summary>
    /// Feedback cards stack in at most this many vertical slots; ShowFeedbackCard clamps the slot
    /// index to 0..2 and pushes earlier cards up once a fourth card arrives.
    /// </summary>
    private const int MaxCardsOnScreen = 3;
    #endregion

    #region Inspector Variables
    public UILabel BigStatsScoreValueLabel;
	public UILabel BigStatsCoinsValueLabel;
	public UILabel BigStatsTimeValueLabel;
	public Transform CardListTransform;
    public UITable CardListTable;
    public GameObject AchievementCardPrefab;
    public AnimationTrigger BigStatsAnimation;
	public UIDraggablePanel CardListPanel;
	public UISprite EveryplayIcon;
	public LevelCompleteCard LevelCompleteCard;
	public BestTimeCard BestTimeCard;
	public HighScoreCard HighScoreCard;
	public BonusCard DoubleCoinBonusCard;
	public BonusCard DoubleScoreBonusCard;
    /// <summary>
    /// Pool of achievement cards; QueueFeedbackCards grows it from AchievementCardPrefab when a
    /// level unlocks more achievements than it holds.
    /// </summary>
    public List<AchievementCard> AchievementCards;
    /// <summary>
    /// The count of these cards caps how many leaderboard rows are shown, the player's own row
    /// included.
    /// </summary>
    public List<FriendScoreCard> FriendScoreCards;
    public List<FriendScoreCard> WorldScoreCards;
    public GameObject NoFacebookConnectionLabel;
    public GameObject NoWorldConnectionLabel;
    public UIButton FriendsLeaderboardsTab;
    public UIButton WorldLeaderboardsTab;
    public GameObject FriendsLeaderboardContainer;
    public GameObject WorldLeaderboardContainer;
    public GameObject FriendsLoadingContainer;
    public LevelEndChallengeButton ChallengeButton;
    public UIButton RestartButton;
    public GameObject NormalButtonsContainer;
    public GameObject EndButtonsContainer;
    public UIDraggablePanel DraggablePanel;
    public UITable FriendsGrid;
    public UITable WorldGrid;
    #endregion

    #region Members
    private MissionsView _missionView;
    /// <summary>
    /// Seconds elapsed in whichever count-up is running; each counter zeroes it when it hands over
    /// to the next.
    /// </summary>
    private float _bigStatsCountTimer;
	/// <summary>
	/// At most one of these three flags is set at a time, and they pass control in the order score,
	/// coins, time.
	/// </summary>
	private bool _runningBigStatsScoreCounter;
	private bool _runningBigStatsCoinsCounter;
	private bool _runningBigStatsTimeCounter;
    /// <summary>
    /// False while a mission list covers the screen; HideLists then closes the mission list instead
    /// of sliding the card list out.
    /// </summary>
    private bool _cardListVisible = true;
    private List<LevelEndCard> _cardList;
    /// <summary>
    /// Index into _cardList of the card currently animating; the animation handlers advance it.
    /// </summary>
    private int _cardIndex;
    /// <summary>
    /// Drives the tick sound while the stats count up; it is armed only on the first showing for a
    /// level.
    /// </summary>
    private bool _statsTickTimerRunning;
    private float _statsTickTimer;
    /// <summary>
    /// Starts at -1 so the increment in Show makes the first showing 0; the count-up runs only when
    /// it is 0, and OnRestartButtonClicked sets it back to -1.
    /// </summary>
    private int _timesShownForThisLevel = -1;
    private LeaderBoardOption _activeLeaderboard;
    /// <summary>
    /// Set when a mission list slid the card list out; ShowCardList then parks the list off-screen
    /// instead of animating it in, and the "CardListIn" event clears it.
    /// </summary>
    private bool _cardListWasHidden = false;
    /// <summary>
    /// Cached leaderboard scores; null or empty makes GetHighScores request them again, so a
    /// successful fetch is reused by later showings.
    /// </summary>
    private List<IScore> _facebookHighScores;
    private List<IScore> _worldHighScores;
    #endregion

    #region Colors
    /// <summary>
    /// Default colors for the selected and the unselected leaderboard tab.
    /// </summary>
    private static readonly Color32 ActiveLeaderboardTabColor   = new Color32(155,  56, 233, 255);
    private static readonly Color32 InactiveLeaderboardTabColor = new Color32(130,  36, 204, 255);
    #endregion

    #region OnDestroy
    /// <summary>
    /// Clears the animation handlers set in Awake and Start by assigning null, which drops every
    /// subscriber at once, and unsubscribes from the missions view and the challenge button.
    /// </summary>
    public override void OnDestroy()
	{
		base.OnDestroy();

		this.CardListTransform.GetComponent<AnimationTrigger>().OnAnimationEvent = null;
		this.LevelCompleteCard.AnimationTrigger.OnAnimationEvent = null;
		this.HighScoreCard.AnimationTrigger.OnAnimationEvent = null;
		this.BestTimeCard.AnimationTrigger.OnAnimationEvent = null;
		this.DoubleCoinBonusCard.AnimationTrigger.OnAnimationEvent = null;
		this.DoubleScoreBonusCard.AnimationTrigger.OnAnimationEvent = null;
		this.BigStatsAnimation.OnAnimationEvent = null;

		this._missionView.MissionClickedEvent -= this.MissionButtonClicked;
		this.ChallengeButton.ShowChallengeEvent -= this.ShowChallengeScreen;
    }

    #endregion
    #region Init
    /// <summary>
    /// Looks up the missions view by name; if it is missing the method logs and returns before
    /// subscribing the challenge and mission events.
    /// </summary>
    public override void Awake()
	{
		base.Awake();

		this.BigStatsAnimation.OnAnimationEvent = this.OnBigStatsAnimationTrigger;

		this._missionView = this.UIManager.GetUIView( "Missions" ) as MissionsView;
		if ( this._missionView == null )
		{
			Debug.LogError( "Error in LevelEndView: could not find missions view.", this.gameObject );
			return;
		}

		if ( this.ChallengeButton == null )
		{
			Debug.LogError( "Error in LevelEndView: ChallengeButton not set in the inspector.", this.gameObject );
		}
		else
		{
			this.ChallengeButton.ShowChallengeEvent += this.ShowChallengeScreen;
		}

		this._missionView.MissionClickedEvent += this.MissionButtonClicked;
	}

	/// <summary>
	/// The card list and every built-in card share one handler, OnFeedbackCardAnimationTrigger,
	/// which tells cards apart only by _cardIndex; cards created later in QueueFeedbackCards
	/// subscribe themselves there.
	/// </summary>
	public override void Start()
	{
		base.Start();

		this.CardListTransform.GetComponent<AnimationTrigger>().OnAnimationEvent += this.OnFeedbackCardAnimationTrigger;
		this.LevelCompleteCard.AnimationTrigger.OnAnimationEvent += this.OnFeedbackCardAnimationTrigger;
		this.HighScoreCard.AnimationTrigger.OnAnimationEvent += this.OnFeedbackCardAnimationTrigger;
		this.BestTimeCard.AnimationTrigger.OnAnimationEvent += this.OnFeedbackCardAnimationTrigger;
		this.DoubleCoinBonusCard.AnimationTrigger.OnAnimationEvent += this.OnFeedbackCardAnimationTrigger;
		this.DoubleScoreBonusCard.AnimationTrigger.OnAnimationEvent += this.OnFeedbackCardAnimationTrigger;
		foreach ( AchievementCard achievementCard in this.AchievementCards )
		{
			achievementCard.AnimationTrigger.OnAnimationEvent += this.OnFeedbackCardAnimationTrigger;
		}
    }
    #endregion

    #region Visibility
    /// <summary>
    /// Shows the missions view alongside this one; PlayDisappearAnimation hides it again.
    /// </summary>
    protected override void PlayAppearAnimation( TransitionAnimationFinishedCallback transitionFinishedCallback )
	{
		base.PlayAppearAnimation( transitionFinishedCallback );

		this.UIManager.ShowUIView( "Missions" );
	}

	protected override void PlayDisappearAnimation( TransitionAnimationFinishedCallback transitionFinishedCallback )
	{
		base.PlayDisappearAnimation( transitionFinishedCallback );

		this.UIManager.HideUIView( "Missions", true );
	}

	/// <summary>
	/// Order matters: the increment must come before ResetState, which reads the count, and the
	/// card queue is rebuilt before any animation event indexes into it.
	/// </summary>
	protected override void Show( UIViewVisibilityState previousVisibilityState )
	{
		base.Show( previousVisibilityState );

		YetiFacebook.StillConnected();

	    // Only one button set is active: the end set on the last level, the normal set otherwise.
	    NormalButtonsContainer.SetActive( !GameManager.Instance.IsLastLevel );
	    EndButtonsContainer.SetActive( GameManager.Instance.IsLastLevel );

	    this._timesShownForThisLevel++;
		this.ResetState();

        GetHighScores();
        // Draws world cards from any cached world scores right away; it returns early when none
        // are cached yet.
        UpdateWorldScoreCards();
        QueueFeedbackCards();
		this.HideLists();
    }

	/// <summary>
	/// On the first showing the stat labels start at zero and the tick sound is armed for the
	/// count-up; on later showings the labels show the final values at once and no tick plays. All
	/// cards are hidden and rewound, the card list is deactivated and recentred, and input is
	/// re-enabled.
	/// </summary>
	private void ResetState()
	{
		this._bigStatsCountTimer = 0.0f;

		this._runningBigStatsScoreCounter = false;
		this._runningBigStatsCoinsCounter = false;
		this._runningBigStatsTimeCounter = false;

		this._statsTickTimer = 0.0f;

        if ( this._timesShownForThisLevel == 0 )
        {
            this._statsTickTimerRunning = true;
        }
        else
        {
            this._statsTickTimerRunning = false;

            // "{0:n0}" groups thousands in the current culture, e.g. 12345 becomes "12,345" in
            // English.
            this.BigStatsScoreValueLabel.text = string.Format( "{0:n0}", GameManager.Instance.LevelManager.Score );
            this.BigStatsCoinsValueLabel.text = string.Format( "{0:n0}", GameManager.Instance.LevelManager.CollectedCoins );
            this.BigStatsTimeValueLabel.text = GameManager.Instance.LevelManager.PlayTime.TimeString();
        }

        if( this._timesShownForThisLevel == 0 )
        {
            this.BigStatsScoreValueLabel.text = "0";
            this.BigStatsCoinsValueLabel.text = "0";
            this.BigStatsTimeValueLabel.text = "00:00:00";
        }

        // The card list starts inactive; ShowCardList activates it once the stats are done.
        this.CardListTransform.localPosition = Vector3.zero;
		this._cardIndex = 0;
		this.CardListTransform.gameObject.SetActive( false );
		this.LevelCompleteCard.ResetAnimationTransform();
		this.LevelCompleteCard.transform.localPosition = Vector3.zero;
        this.HighScoreCard.gameObject.SetActive(false);
        this.HighScoreCard.ResetAnimationTransform();
        this.BestTimeCard.gameObject.SetActive(false);
        this.BestTimeCard.ResetAnimationTransform();
        this.DoubleCoinBonusCard.gameObject.SetActive(false);
        this.DoubleCoinBonusCard.ResetAnimationTransform();
        this.DoubleScoreBonusCard.gameObject.SetActive(false);
        this.DoubleScoreBonusCard.ResetAnimationTransform();

        foreach (AchievementCard achievementCard in AchievementCards)
        {
            achievementCard.gameObject.SetActive(false);
            achievementCard.ResetAnimationTransform();
        }

        _cardListWasHidden = false;
	    ShowActiveLeaderboardTab();
		this.EnableInputControls();

	    ChallengeButton.Reset();
	    DraggablePanel.ResetPosition();

	}
    #endregion

    #region Update
    public override void Update()
	{
		this.UpdateBigStats();
	}
    #endregion

    #region Friends

    /// <summary>
    /// Toggles the two containers and swaps the tab default colors to match _activeLeaderboard,
    /// then updates both buttons so the new colors take effect.
    /// </summary>
    private void ShowActiveLeaderboardTab()
    {
        if (_activeLeaderboard == LeaderBoardOption.Friends)
        {
            FriendsLeaderboardContainer.SetActive(true);
            WorldLeaderboardContainer.SetActive(false);
            FriendsLeaderboardsTab.defaultColor = ActiveLeaderboardTabColor;
            WorldLeaderboardsTab.defaultColor = InactiveLeaderboardTabColor;
        }
        else if (_activeLeaderboard == LeaderBoardOption.World)
        {
            FriendsLeaderboardContainer.SetActive(false);
            WorldLeaderboardContainer.SetActive(true);
            FriendsLeaderboardsTab.defaultColor = InactiveLeaderboardTabColor;
            WorldLeaderboardsTab.defaultColor = ActiveLeaderboardTabColor;
        }

        FriendsLeaderboardsTab.UpdateColor(true, true);
        WorldLeaderboardsTab.UpdateColor(true, true);
    }

    /// <summary>
    /// For each leaderboard, either requests it, hiding its cards, clearing its no-connection label
    /// and showing the loading container, or rebuilds the cards directly from cached scores. The
    /// requests are answered through the two callbacks below.
    /// </summary>
    private void GetHighScores()
    {
        if (_facebookHighScores == null || _facebookHighScores.Count == 0)
        {
            foreach (FriendScoreCard friendScoreCard in FriendScoreCards)
            {
                friendScoreCard.gameObject.SetActive(false);
            }
            NoFacebookConnectionLabel.SetActive(false);
            FriendsLoadingContainer.SetActive(true);

            FacebookLeaderboards.GetFriendsLeaderboard(GameManager.Instance.CurrentLevelName, FacebookFriendLeaderboardReceivedCallback);
        }
        else
        {
            UpdateFriendScoreCards();
        }

        if (_worldHighScores == null || _worldHighScores.Count == 0)
        {
            foreach (FriendScoreCard worldScoreCard in WorldScoreCards)
            {
                worldScoreCard.gameObject.SetActive(false);
            }
            NoWorldConnectionLabel.SetActive(false);
            FriendsLoadingContainer.SetActive(true);

            FacebookLeaderboards.GetWorldLeaderboard(GameManager.Instance.CurrentLevelName, FacebookWorldLeaderboardReceivedCallback);
        }
        else
        {
            UpdateWorldScoreCards();
        }
    }

    /// <summary>
    /// Failure or a null leaderboard hides all friend cards, shows the no-connection label and
    /// clears the cache so the next showing asks again; success caches a copy of the scores and
    /// builds the cards. The loading container is hidden either way.
    /// </summary>
    public void FacebookFriendLeaderboardReceivedCallback(bool success, ILeaderboard leaderboard, params object[] values)
    {
        if (!success || leaderboard == null)
        {
            foreach (FriendScoreCard friendScoreCard in FriendScoreCards)
            {
                friendScoreCard.gameObject.SetActive(false);
            }
            NoFacebookConnectionLabel.SetActive(true);
            _facebookHighScores = null;
        }
        else
        {
            NoFacebookConnectionLabel.SetActive(false);
            _facebookHighScores = new List<IScore>(leaderboard.Scores);
            UpdateFriendScoreCards();
        }

        FriendsLoadingContainer.SetActive(false);
    }

    /// <summary>
    /// Unlike the friend callback, success first loads user data for every score's id, and the
    /// cards are built in UsersDataLoadedCallback once that returns.
    /// </summary>
    public void FacebookWorldLeaderboardReceivedCallback(bool success, ILeaderboard leaderboard, params object[] values)
    {
        if (!success || leaderboard == null)
        {
            foreach (FriendScoreCard worldScoreCard in WorldScoreCards)
            {
                worldScoreCard.gameObject.SetActive(false);
            }
            NoWorldConnectionLabel.SetActive(true);
            _worldHighScores = null;
        }
        else
        {
            NoWorldConnectionLabel.SetActive(false);
            _worldHighScores = new List<IScore>(leaderboard.Scores);
            // long.Parse requires every UserId in the world scores to be numeric text.
            FacebookTF.Instance.LoadUsersData(_worldHighScores.Select(score => long.Parse(score.User.UserId)).ToList(), UsersDataLoadedCallback);
        }

        FriendsLoadingContainer.SetActive(false);
    }

    /// <summary>
    /// Rebuilds the world cards whether or not every user loaded.
    /// </summary>
    private void UsersDataLoadedCallback(bool success, Dictionary<long, FacebookUser> usersData, List<long> userIdsThatFailedToLoad, params object[] values)
    {
        UpdateWorldScoreCards();
    }

    /// <summary>
    /// Builds at most one row per card: the player's entry, carrying the higher of this run's score
    /// and their leaderboard score, then leaderboard entries from the first cardCount positions,
    /// skipping the player's own. With 3 cards, a run score of 500 and scores A 900, player 400, B
    /// 300, C 200, the range is A, player, B; the list becomes player 500, A 900, B 300 and sorts
    /// to A, player, B, with the player's row in yellow.
    /// </summary>
    private void UpdateFriendScoreCards()
    {
        int cardCount = FriendScoreCards.Count;

        IScore userScore = _facebookHighScores.Find(s => s.User.UserId == FacebookTF.Instance.CurrentUserId.ToString(CultureInfo.InvariantCulture));
        int ownScore = GameManager.Instance.LevelManager.Score;

        if (userScore != null && userScore.ScoreValue > ownScore)
        {
            ownScore = userScore.ScoreValue;
        }

        List<FacebookScore> highScoreCopy = new List<FacebookScore> { new FacebookScore{FacebookId = FacebookTF.Instance.CurrentUserId, Score = ownScore} };

        // GetRange needs a count no larger than the list, hence the smaller of the two counts.
        int entriesToCopyFromBeginning = _facebookHighScores.Count < cardCount ? _facebookHighScores.Count : cardCount;
        IEnumerable<IScore> topScoreEntries = _facebookHighScores.GetRange(0, entriesToCopyFromBeginning);

        foreach (IScore score in topScoreEntries)
        {
            if (highScoreCopy.Count >= cardCount)
            {
                break;
            }

            long userId;
            // An id that fails to parse leaves userId at 0.
            long.TryParse(score.User.UserId, out userId);

            if(userId == FacebookTF.Instance.CurrentUserId) continue;

            highScoreCopy.Add(new FacebookScore { FacebookId = userId, Score = score.ScoreValue });
        }

        // Every card is hidden and reset to white first, so rows left over from a longer earlier
        // list do not stay on screen.
        foreach (FriendScoreCard friendScoreCard in FriendScoreCards)
        {
            friendScoreCard.FriendNameLabel.color = Color.white;
            friendScoreCard.FriendScoreLabel.color = Color.white;
            friendScoreCard.gameObject.SetActive(false);
        }

        int i = 0;
        // Sorts highest score first.
        highScoreCopy.Sort((a, b) => a.Score > b.Score ? -1 : 1);
        foreach (FacebookScore friendScore in highScoreCopy)
        {
            FriendScoreCard friendScoreCard = FriendScoreCards[i];

            friendScoreCard.Score = friendScore.Score;
            friendScoreCard.FacebookUserInfo = FacebookTF.Instance.GetUser(friendScore.FacebookId);

            if (friendScore.FacebookId == FacebookTF.Instance.CurrentUserId)
            {
                friendScoreCard.FriendNameLabel.color = Color.yellow;
                friendScoreCard.FriendScoreLabel.color = Color.yellow;
            }

            friendScoreCard.gameObject.SetActive(true);
            i++;
        }

        FriendsGrid.Reposition();
    }

    /// <summary>
    /// Same merge as the friend cards, with two differences: the player's leaderboard entry is
    /// looked up only when logged in, and when logged out the own row gets id -2341, for which a
    /// user record named by the localized "you" string is built instead of a lookup.
    /// </summary>
    private void UpdateWorldScoreCards()
    {
        if (_worldHighScores == null)
        {
            return;
        }

        int cardCount = WorldScoreCards.Count;

        IScore userScore = null;
        if (YetiFacebook.IsLoggedIn)
        { 
            userScore = _worldHighScores.Find(s => s.User.UserId == FacebookTF.Instance.CurrentUserId.ToString(CultureInfo.InvariantCulture));
        }

        int ownScore = GameManager.Instance.LevelManager.Score;

        if (userScore != null && userScore.ScoreValue > ownScore)
        {
            ownScore = userScore.ScoreValue;
        }

        List<FacebookScore> highScoreCopy = new List<FacebookScore> { new FacebookScore { FacebookId = YetiFacebook.IsLoggedIn ? FacebookTF.Instance.CurrentUserId : -2341, Score = ownScore } };

        int entriesToCopyFromBeginning = _worldHighScores.Count < cardCount ? _worldHighScores.Count : cardCount;
        IEnumerable<IScore> topScoreEntries = _worldHighScores.GetRange(0, entriesToCopyFromBeginning);

        foreach (IScore score in topScoreEntries)
        {
            if (highScoreCopy.Count >= cardCount)
            {
                break;
            }

            long userId;
            long.TryParse(score.User.UserId, out userId);

            if (userId == FacebookTF.Instance.CurrentUserId) continue;

            highScoreCopy.Add(new FacebookScore { FacebookId = userId, Score = score.ScoreValue });
        }

        foreach (FriendScoreCard worldScoreCard in WorldScoreCards)
        {
            worldScoreCard.FriendNameLabel.color = Color.white;
            worldScoreCard.FriendScoreLabel.color = Color.white;
            worldScoreCard.gameObject.SetActive(false);
        }

        int i = 0;
        highScoreCopy.Sort((a, b) => a.Score > b.Score ? -1 : 1);
        foreach (FacebookScore friendScore in highScoreCopy)
        {
            FriendScoreCard worldScoreCard = WorldScoreCards[i];

            worldScoreCard.Score = friendScore.Score;

            if (friendScore.FacebookId == -2341)
            {
                worldScoreCard.FacebookUserInfo = new FacebookUser(friendScore.FacebookId, Localization.Instance.GetLocalizedString("you"), string.Empty, Gender.Unknown, null, null, false);
            }
            else
            {
                worldScoreCard.FacebookUserInfo = FacebookTF.Instance.GetUser(friendScore.FacebookId);
            }

            if (friendScore.FacebookId == FacebookTF.Instance.CurrentUserId)
            {
                worldScoreCard.FriendNameLabel.color = Color.yellow;
                worldScoreCard.FriendScoreLabel.color = Color.yellow;
            }

            worldScoreCard.gameObject.SetActive(true);
            i++;
        }

        WorldGrid.Reposition();
    }
    #endregion

    /// <summary>
    /// Hides every view, ends the level and clears the challenge and ghost state held on
    /// GameManager.
    /// </summary>
    public void OnNextButtonClicked()
	{
		this.DisableInputControls();

		this.UIManager.HideAllUIViews( true );
		GameManager.Instance.LevelManager.EndLevel( true );

        GameManager.Instance.IncomingChallenge = null;
        GameManager.Instance.GhostFile = null;
        GameManager.Instance.OutgoingChallenge = null;
        GameManager.Instance.ExtraChallengeValue = 0;
        GameManager.Instance.GhostData.Clear();
    }

    /// <summary>
    /// Resetting _timesShownForThisLevel to -1 makes the next Show after the reload count as a
    /// first showing and run the count-up again; the challenge and ghost state is kept.
    /// </summary>
    public void OnRestartButtonClicked()
	{
		this.DisableInputControls();

		this.UIManager.HideAllUIViews( true );
        this._timesShownForThisLevel = -1;
        GameManager.Instance.ReloadCurrentLevel();
	}

	/// <summary>
	/// Like OnNextButtonClicked, but goes to the "StartMenu" menu instead of ending the level.
	/// </summary>
	public void OnMainMenuButtonClicked()
	{
		this.DisableInputControls();

		this.UIManager.HideAllUIViews( true );
		GameManager.Instance.TransitionToMenu( "StartMenu" );

        GameManager.Instance.IncomingChallenge = null;
        GameManager.Instance.GhostFile = null;
        GameManager.Instance.OutgoingChallenge = null;
        GameManager.Instance.ExtraChallengeValue = 0;
        GameManager.Instance.GhostData.Clear();
    }

    /// <summary>
    /// Tags the recording with the level name and score, stops any running recording and opens the
    /// sharing modal; OnEveryplayWindowClosed removes the close handler again.
    /// </summary>
    public void OnVideoReplayButtonClicked()
	{
		// Everyplay OVERLAY
		Everyplay.SharedInstance.WasClosed += OnEveryplayWindowClosed;

		Everyplay.SharedInstance.SetMetadata( "level_name", GameManager.Instance.CurrentLevelName );
		Everyplay.SharedInstance.SetMetadata( "score", GameManager.Instance.LevelManager.Score );
		if ( Everyplay.SharedInstance.IsRecording() )
		{
			Everyplay.SharedInstance.StopRecording();
		}
		Everyplay.SharedInstance.ShowSharingModal();
	}

	/// <summary>
	/// Coroutine: after delay seconds it shows the dark fade layer, then half a second later shows
	/// this view again by its name.
	/// </summary>
	private IEnumerator ReOpenView( float delay )
	{
		yield return new WaitForSeconds( delay );

		this.UIManager.ShowUIView( "DarkFadeLayer" );

		yield return new WaitForSeconds( 0.5f );

		this.UIManager.ShowUIView( this.Name );
	}

	/// <summary>
	/// NewVisibility true means a mission list is opening, so the card list slides out and is
	/// flagged as hidden; otherwise it slides back in after 0.1 s.
	/// </summary>
	private void MissionButtonClicked( MissionsView sender, MissionsView.MissionClickedArgs eventArgs )
	{
		if( !eventArgs.NewVisibility )
        {
            PlayAnimation( "CardList-In", 0.1f );
            _cardListVisible = true;
        }
        else
        {
		    PlayAnimation( "CardList-Out" );
		    _cardListWasHidden = true;
            _cardListVisible = false;
        }
	}

    /// <summary>
    /// Hides the lists and this view before showing the "Friends" view.
    /// </summary>
    private void ShowChallengeScreen( LevelEndChallengeButton sender, ShowChallengeArgs eventArgs )
    {
        this.HideLists();
        this.UIManager.HideUIView(this.Name, true);
        this.UIManager.ShowUIView("Friends");
    }

    private void OnEveryplayWindowClosed()
	{
		Everyplay.WasClosed -= OnEveryplayWindowClosed;
	}

	/// <summary>
	/// Switches tabs and repositions the friends grid; the friend cards are not rebuilt here.
	/// </summary>
	public void OnFriendsLeaderboardsTabClicked()
    {
        _activeLeaderboard = LeaderBoardOption.Friends;
        ShowActiveLeaderboardTab();
        FriendsGrid.Reposition();
    }

    /// <summary>
    /// Also rebuilds the world cards, which does nothing until world scores are cached.
    /// </summary>
    public void OnWorldLeaderboardsTabClicked()
    {
        _activeLeaderboard = LeaderBoardOption.World;
        ShowActiveLeaderboardTab();
        UpdateWorldScoreCards();
    }

	/// <summary>
	/// Hides this view and shows the "Store" view.
	/// </summary>
	public void OnStoreButtonPressed()
	{
		this.UIManager.HideUIView(this.Name, true);
		this.UIManager.ShowUIView("Store");
	}

	/// <summary>
	/// Runs three counters one after another, score then coins then time, sharing one timer. Each
	/// counter resets the timer and hands over to the next when it finishes. A zero value skips its
	/// counter in the same frame. A play time under one second ends the chain, and the tick sound,
	/// without showing the card list.
	/// </summary>
	private void UpdateBigStats()
	{
		// No counter advances while there is no level manager.
		if ( GameManager.Instance.LevelManager == null )
		{
			return;
		}

		//Counting the score
		if ( this._runningBigStatsScoreCounter )
		{
			int lvlMngrScore = GameManager.Instance.LevelManager.Score;

			if ( lvlMngrScore == 0 )
			{
				this._bigStatsCountTimer = 0.0f;
				this._runningBigStatsScoreCounter = false;
				this._runningBigStatsCoinsCounter = true;
				this.BigStatsScoreValueLabel.text = "0";
				return;
			}

			this._bigStatsCountTimer += Time.deltaTime;
			// The factor makes the count rise 3000 points per second up to 6000 points and take 2
			// seconds above that: 1200 points gives a factor of 2.5 and finishes after about 0.4
			// s, while 12000 gives 0.25, clamped to 0.5, so 6000 points a second for 2 s.
			float scoreScaleFactor = 3000f / lvlMngrScore;

			if ( scoreScaleFactor < 0.5f )
			{
				scoreScaleFactor = 0.5f;
			}

			int displayScore = (int)( lvlMngrScore * this._bigStatsCountTimer * scoreScaleFactor );

			// The count ends only once the display passes the target; it is then clamped and the
			// coins counter starts within this same frame.
			if ( displayScore > lvlMngrScore )
			{
				displayScore = lvlMngrScore;
				this._bigStatsCountTimer = 0.0f;
				this._runningBigStatsScoreCounter = false;
				this._runningBigStatsCoinsCounter = true;
			}

			this.BigStatsScoreValueLabel.text = string.Format( "{0:n0}", displayScore );
        }

        //Counting the coins
        if ( this._runningBigStatsCoinsCounter )
		{
			int collectedCoins = GameManager.Instance.LevelManager.CollectedCoins;

			if ( collectedCoins == 0 )
			{
				this._bigStatsCountTimer = 0.0f;
				this._runningBigStatsCoinsCounter = false;
				this._runningBigStatsTimeCounter = true;
				this.BigStatsCoinsValueLabel.text = "0";
				return;
			}

			this._bigStatsCountTimer += Time.deltaTime;
			// Same scheme: 30 coins per second up to 60 coins, else 2 seconds; 45 coins give a
			// factor of about 0.67 and finish in 1.5 s.
			float coinScaleFactor = 30f / collectedCoins;

			if ( coinScaleFactor < 0.5f )
			{
				coinScaleFactor = 0.5f;
			}

			int displayCoins = (int)( collectedCoins * this._bigStatsCountTimer * coinScaleFactor );
			if ( displayCoins > collectedCoins )
			{
				displayCoins = collectedCoins;
				this._bigStatsCountTimer = 0.0f;
				this._runningBigStatsCoinsCounter = false;
				this._runningBigStatsTimeCounter = true;
			}

			this.BigStatsCoinsValueLabel.text = string.Format( "{0:n0}", displayCoins );
        }

        //Counting the time
        if (this._runningBigStatsTimeCounter)
        {
            float levelMngrTime = GameManager.Instance.LevelManager.PlayTime;

            if (levelMngrTime < 1f )
            {
                this._bigStatsCountTimer = 0.0f;
                this._runningBigStatsTimeCounter = false;
                _statsTickTimerRunning = false;
                BigStatsTimeValueLabel.text = "00:00:00";

                if (Everyplay.IsRecording())
                    EveryplayOverlay.StopRecording();

                return;
            }

            this._bigStatsCountTimer += Time.deltaTime;
            // 60 seconds of play time per real second up to 120 s, else 2 seconds; a 90 s run
            // counts up in 1.5 s.
            float TimeScaleFactor = 60f / levelMngrTime;

            if (TimeScaleFactor < 0.5f)
            {
                TimeScaleFactor = 0.5f;
            }

            float displayTimer = levelMngrTime * this._bigStatsCountTimer * TimeScaleFactor;

            // Finishing the time count stops the tick sound, stops any recording and shows the
            // card list, ending the stats sequence.
            if (displayTimer > levelMngrTime)
            {
                displayTimer = levelMngrTime;
                this._bigStatsCountTimer = 0.0f;
                this._runningBigStatsTimeCounter = false;
                _statsTickTimerRunning = false; 
                if (Everyplay.IsRecording())
                    EveryplayOverlay.StopRecording();

                ShowCardList();
            }

            // The last field is hundredths. A time of 83.45 s gives 1 minute, 23
            // seconds and 45 hundredths, shown as "01:23:45".
            int minutes = (int)displayTimer / 60;
            int seconds = (int)displayTimer - (minutes * 60);
            int hundredths = (int)(displayTimer % 1 * 100);

            BigStatsTimeValueLabel.text = string.Format("{0:00}:{1:00}:{2:00}", minutes, seconds, hundredths);
        }

        // Plays a tick every 0.07 s while counting; a frame in which a zero-value counter returns
        // early plays no tick.
        if ( this._statsTickTimerRunning )
        {
            this._statsTickTimer += Time.deltaTime;
            if(this._statsTickTimer >= 0.07f)
            {
                AudioManager.Instance.Play2DSoundFx("ingamemenu", "levelend_scoretick", false, false);
                this._statsTickTimer = 0.0f;
            }
        }
    }
    #region Feedback Cards
    /// <summary>
    /// Builds _cardList in display order: the level-complete card first, then the high-score,
    /// best-time, double-coin and double-score cards when earned, then one card per unlocked
    /// achievement. A negative BestTimeDifference counts as a new best time.
    /// </summary>
    private void QueueFeedbackCards()
	{
		this._cardList = new List<LevelEndCard>() { this.LevelCompleteCard };
		if ( GameManager.Instance.LevelManager.AchievedHighScore )
		{
            this._cardList.Add( this.HighScoreCard );
		}

		if ( GameManager.Instance.LevelManager.BestTimeDifference < 0.0f )
		{
            this._cardList.Add( this.BestTimeCard );

			this.BestTimeCard.TimeDifference = GameManager.Instance.LevelManager.BestTimeDifference;
		}

		if ( GameManager.Instance.LevelManager.ReceivedDoubleCoinsBonus )
		{
			// Add bonus internationalized text
			this.DoubleCoinBonusCard.Title = Localization.Instance.GetLocalizedString( "card_bonus_coin_title" );
			this.DoubleCoinBonusCard.Message = Localization.Instance.GetLocalizedString( "card_bonus_coin_message" );
            this._cardList.Add( this.DoubleCoinBonusCard );
		}

		if ( GameManager.Instance.LevelManager.ReceivedDoubleScoreBonus )
		{
			// Add bonus internationalized text
			this.DoubleScoreBonusCard.Title = Localization.Instance.GetLocalizedString( "card_bonus_score_title" );
			this.DoubleScoreBonusCard.Message = Localization.Instance.GetLocalizedString( "card_bonus_score_message" );
            this._cardList.Add( this.DoubleScoreBonusCard );
		}

        if( GameManager.Instance.LevelManager.UnlockedAchievements.Count > 0 )
        {
            // Reuses the existing achievement cards first and creates more from the prefab when
            // needed. New cards are added to AchievementCards, so later showings reuse them.
            int existingAchievementCardCount = AchievementCards.Count;
            for( int i = 0; i < GameManager.Instance.LevelManager.UnlockedAchievements.Count; i++ )
            {
                AchievementCard newAchievementCard;

                if (i < existingAchievementCardCount)
                {
                    newAchievementCard = AchievementCards[i];
                }
                else
                {
                    // A prefab without an AchievementCard component logs an error and stops
                    // queuing, keeping the cards queued so far.
                    GameObject achievementCardObject = Instantiate( AchievementCardPrefab ) as GameObject;
                    if (achievementCardObject == null || achievementCardObject.GetComponent<AchievementCard>() == null)
                    {
                        Debug.LogError( "Achievement card prefab invalid." );
                        return;
                    }
                    newAchievementCard = achievementCardObject.GetComponent<AchievementCard>();
                    // New cards join the card list table and get the handler Start gave the
                    // existing ones, since Start has already run.
                    newAchievementCard.gameObject.transform.parent = CardListTable.transform;
                    newAchievementCard.gameObject.transform.localScale = Vector3.one;
                    AchievementCards.Add(newAchievementCard);
                    newAchievementCard.AnimationTrigger.OnAnimationEvent += this.OnFeedbackCardAnimationTrigger;
                }

                newAchievementCard.Achievement = GameManager.Instance.LevelManager.UnlockedAchievements[i];
                this._cardList.Add(newAchievementCard);

                // Queued cards stay hidden until ShowFeedbackCard activates them.
                newAchievementCard.gameObject.SetActive( false );

            }
        }
    }

	/// <summary>
	/// Places the card in slot _cardIndex, capped at the last of the MaxCardsOnScreen slots, 165
	/// units apart: index 0 at y 0, index 1 at -165, index 2 and beyond at -330. From the fourth
	/// card on, every earlier card is rewound and plays the push-up animation while the new card
	/// takes the lowest slot.
	/// </summary>
	private void ShowFeedbackCard( LevelEndCard card )
	{
		float card_y = -165 * Mathf.Clamp( this._cardIndex, 0, MaxCardsOnScreen - 1 );
		card.transform.localPosition = new Vector3( 0f, card_y, 0f );
		card.gameObject.SetActive( true );

		card.UpdateContents();

		card.Animation.Play( "LevelEndCard-Add" );

		// Move other cards
		if ( this._cardIndex >= MaxCardsOnScreen )
		{
			for ( int i = 0; i < this._cardIndex; i++ )
			{
				this._cardList[i].ResetAnimationTransform();
				this._cardList[i].Animation.Play( "LevelEndCard-PushedUp" );
			}
		}

		AudioManager.Instance.Play2DSoundFx( "ingamemenu", "levelend_card_in", false, false );
	}

	/// <summary>
	/// Refreshes the level-complete card so it shows the final stats. If a mission list hid the
	/// cards, the list is activated but parked at y -1000 without the in animation; otherwise it
	/// slides in with a sound.
	/// </summary>
	private void ShowCardList()
	{
		this.CardListTransform.gameObject.SetActive( true );

		//Update level complete card's stats
		if( this._cardList != null && this._cardList.Count > 0 && this._cardList[0] is LevelCompleteCard )
		    this._cardList[0].UpdateContents();

		if ( this._cardListWasHidden )
		{
			this.CardListTransform.position = new Vector3(0f, - 1000f, 0f);
		}
		else
		{
			this.PlayAnimation( "CardList-In" );
			AudioManager.Instance.Play2DSoundFx("ingamemenu", "levelend_card_in", false, false );
		}
	}

	/// <summary>
	/// When the card list is already out of view, the open mission list is closed instead.
	/// </summary>
	private void HideLists()
	{
		if ( !this._cardListVisible )
        {
            this._missionView.HideMissionList();
		    return;
		}

		PlayAnimation("CardList-Out");
    }
    #endregion

    /// <summary>
    /// "CardInPlace" runs the current card's content; "CardFinished" advances _cardIndex and shows
    /// the next card, if any; "CardListIn" clears the hidden flag and runs the current card's
    /// content, which is how the first card, never passed to ShowFeedbackCard, gets started. The
    /// last card's "CardFinished" leaves _cardIndex on that card.
    /// </summary>
    public void OnFeedbackCardAnimationTrigger( string param )
	{
		switch ( param )
		{
		case "CardInPlace":
			this._cardList[this._cardIndex].AnimateContentAndFinish();
			break;

		case "CardFinished":
			if ( this._cardList.Count > this._cardIndex + 1 )
			{
                this._cardIndex++;
				this.ShowFeedbackCard( this._cardList[this._cardIndex] );
			}
			break;

		case "CardListIn":
			this._cardListWasHidden = false;
			this._cardList[this._cardIndex].AnimateContentAndFinish();
			break;
		}
	}

	/// <summary>
	/// On the first showing the score counter starts; later showings skip the count-up and show the
	/// card list at once.
	/// </summary>
	public void OnBigStatsAnimationTrigger( string param )
	{
		if ( param == "BigStatsInPlace" )
		{
            if( this._timesShownForThisLevel == 0 )
            {
                this._runningBigStatsScoreCounter = true;
            }
            else
            {
                ShowCardList();
            }
		}
	}
}
