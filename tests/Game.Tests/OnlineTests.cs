/*
 * Drives the game's online features end to end, from Facebook login through invites, challenges,
 * ghost races, leaderboards, rank-up notices and device tokens. Each test acts on a menu or level
 * view, or on the manager a level calls, then pumps frames with GameFixture.RunUntil until the
 * fixture's server collections, the saved PlayerPrefs or Statistics.json show the effect. Tests
 * that log in do so through the FacebookOptions connect button and log out in a finally block, so
 * the next test starts logged out. _menu must be read again after a level, because going back to
 * the menu builds a new menu UI. The helpers at the end build ghost runs in the Hashtable shape
 * the game encodes, and read ghost zips back.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using FennoRo.GamePlay;
using FennoRo.Network;
using ICSharpCode.SharpZipLib.Zip;
using RalviTra.Library.IO;
using RalviTra.Library.Social.Facebook;
using StudioServer;
using UnityEngine;
using Xunit;

/// <summary>
/// The online jobs through the game server stand-in and the Facebook stand-in (signed-in user Tom
/// Miller; friends Anna and Ben play the game, Clara and David do not). Views come from the menu
/// and level prefabs; the races against a friend's ghost are played in the scene LevelScene builds,
/// the rest of what a level does is driven through the classes the level calls. Each test that
/// logs in logs out at its end.
/// </summary>
[Collection("Game")]
public class OnlineTests
{
    /// <summary>
    /// Facebook ids of the signed-in user and four friends. They are compared with ids the
    /// fixture's server stores, both as longs and, on the world leaderboard, as strings.
    /// </summary>
    private const long Tom = 100001;
    private const long Anna = 100002;
    private const long Ben = 100003;
    private const long Clara = 100004;
    private const long David = 100005;

    private readonly GameFixture _fixture;
    /// <summary>
    /// Not readonly, because tests that enter a level reassign it after LevelScene.BackToMenu. The
    /// menu UI held before the level is no longer the one LevelScene.MenuUI returns.
    /// </summary>
    private UIManager _menu;

    /// <summary>
    /// xUnit builds a new instance for each test, so this runs before every test. It logs out only
    /// when an earlier test left a session, so each test starts logged out.
    /// </summary>
    public OnlineTests(GameFixture fixture)
    {
        _fixture = fixture;
        fixture.Boot();
        GameFixture.RunUntil(() => LevelScene.MenuUI() != null);
        _menu = LevelScene.MenuUI();
        // LogOut is called only when a session exists, so the constructor never disconnects while
        // already logged out.
        if (YetiFacebook.IsLoggedIn)
        {
            LogOut();
        }
    }

    private static ChallengeManager Challenges
    {
        get { return NetworkManager.Instance.ChallengeManager; }
    }

    /// <summary>
    /// Login fills the user and both friend lists, with FriendIdsWithApp a subset of FriendIds.
    /// Logout empties them; both change the UserLoggedInToFacebook int in the saved PlayerPrefs.
    /// </summary>
    [Fact]
    public void FacebookLoginLoadsTheUserAndFriendsAndLogoutForgetsThem()
    {
        FacebookOptionsView options = View<FacebookOptionsView>("FacebookOptions");
        _menu.ShowUIView("FacebookOptions");
        EngineLoop.RunFrame();
        Assert.True(options.ConnectButton.gameObject.activeSelf);

        options.OnConnectButtonClicked();
        GameFixture.RunUntil(() => YetiFacebook.IsLoggedIn);

        FacebookUser user = FacebookTF.Instance.CurrentUserData;
        Assert.Equal(new object[] { Tom, "Tom", "Miller" }, new object[] { user.UserId, user.FirstName, user.LastName });
        Assert.Equal(new[] { Anna, Ben, Clara, David }, FacebookTF.Instance.FriendIds);
        Assert.Equal(new[] { Anna, Ben }, FacebookTF.Instance.FriendIdsWithApp);
        Assert.Equal("Anna", FacebookTF.Instance.GetUser(Anna).FirstName);
        Assert.Equal(1, _fixture.SavedPrefs()["Ints"]["UserLoggedInToFacebook"].GetValue<int>());
        // After a successful login, the options view closes itself and the start menu shows again,
        // which takes frames.
        GameFixture.RunUntil(() => !_menu.IsUIViewVisible("FacebookOptions") && _menu.IsUIViewVisible("StartMenu"));

        _menu.ShowUIView("FacebookOptions");
        EngineLoop.RunFrame();
        Assert.True(options.DisconnectButton.gameObject.activeSelf);
        // Logout takes effect within the call: the asserts after it pump no frames.
        options.OnDisconnectButtonClicked();

        Assert.False(YetiFacebook.IsLoggedIn);
        Assert.Null(FacebookTF.Instance.CurrentUserData);
        Assert.Empty(FacebookTF.Instance.FriendIds);
        Assert.Equal(0, _fixture.SavedPrefs()["Ints"]["UserLoggedInToFacebook"].GetValue<int>());
        Assert.True(options.ConnectButton.gameObject.activeSelf);
        _menu.HideUIView("FacebookOptions");
    }

    [Fact]
    public void AConnectedPlayerIsLoggedInAgainAtTheNextStart()
    {
        LogIn();
        // The next start: the Facebook session ends with the process, the connected flag stays in
        // the PlayerPrefs, and GameManager.Initialize, finding it in the settings, logs in again.
        // The content (the Inventory the login's page check sets) is loaded at the end of the
        // start's first frame, before the login ends.
        FacebookTF.Instance.Logout();
        // A new Settings reads the PlayerPrefs, so this checks that the connected flag outlived
        // the ended session.
        Assert.True(new Settings().FacebookConnected);
        YetiFacebook.LoginAndRetrieveData();
        EngineLoop.RunFrame();
        Assert.False(YetiFacebook.IsLoggedIn);

        GameFixture.RunUntil(() => YetiFacebook.IsLoggedIn);
        Assert.Equal(Tom, FacebookTF.Instance.CurrentUserData.UserId);
        _menu.ShowUIView("FacebookOptions");
        EngineLoop.RunFrame();
        Assert.True(View<FacebookOptionsView>("FacebookOptions").DisconnectButton.gameObject.activeSelf);
        LogOut();
    }

    [Fact]
    public void LoginInterruptedByAnAppSwitchEndsOnceWithItsAnswer()
    {
        var results = new List<bool>();
        // Records every LoggedInEvent. The single true expected below shows that the app switches
        // produced neither a second result nor a failure.
        YetiFacebook.LoggedInDelegate record = (facebook, eventArgs) => results.Add(eventArgs.Success);
        YetiFacebook.LoggedInEvent += record;
        try
        {
            string log = GameFixture.Log(() =>
            {
                NativeListener listener = UnityEngine.Object.FindObjectOfType<NativeListener>();
                _menu.ShowUIView("FacebookOptions");
                View<FacebookOptionsView>("FacebookOptions").OnConnectButtonClicked();
                // The player leaves for the Facebook dialog twice and is back before it answers
                // (the publish permission is asked for on the next frame): the fallback starts.
                listener.BackgroundSwitch("back");
                listener.BackgroundSwitch("front");
                listener.BackgroundSwitch("back");
                listener.BackgroundSwitch("front");

                // Six seconds: the answer has stopped the five-second fallback.
                EngineLoop.RunFrames(180);
            });

            Assert.Equal(new[] { true }, results);
            Assert.True(YetiFacebook.IsLoggedIn);
            Assert.DoesNotContain("NoUrlDelay", log);
        }
        finally
        {
            // The event is static, so the handler is removed even when an assert fails; otherwise
            // it would keep recording in later tests.
            YetiFacebook.LoggedInEvent -= record;
            LogOut();
        }
    }

    [Fact]
    public void InvitingAFriendWithoutTheGameGivesOneRewindOnlyTheFirstTime()
    {
        LogIn();
        try
        {
            Assert.DoesNotContain(Clara, GameManager.Instance.Statistics.InvitedFriends);
            int rewinds = GameManager.Instance.Inventory.AvailableRewinds;
            FriendsView friends = View<FriendsView>("Friends");
            _menu.ShowUIView("Friends");
            EngineLoop.RunFrame();
            // Before any search, the list shows only the friends who play the game.
            Assert.Equal(new[] { "Anna Berg", "Ben Carter" }, FriendCards(friends).Select(c => c.NameLabel.text));

            // The lower-case query still finds a friend without the game, whose card carries the
            // invite reward container.
            friends.OnInputChanged("clara");
            FriendCard card = Assert.Single(FriendCards(friends));
            Assert.Equal("Clara Dahl", card.NameLabel.text);
            Assert.True(card.InviteExtraContainer.activeSelf);
            card.ButtonPressed();

            Assert.Equal(rewinds + 1, GameManager.Instance.Inventory.AvailableRewinds);
            Assert.False(card.InviteButton.isEnabled);
            // The invite is written to Statistics.json on disk as well as held in memory.
            Assert.Contains(Clara, SavedStatistics()["invited_friends"].AsArray().Select(id => id.GetValue<long>()));

            // Clearing and retyping the search builds the card anew, so its state now comes from
            // the stored invited list rather than from the pressed button.
            friends.OnInputChanged(string.Empty);
            friends.OnInputChanged("clara");
            card = Assert.Single(FriendCards(friends));
            Assert.False(card.InviteExtraContainer.activeSelf);
            card.ButtonPressed();
            // A second invite to the same friend leaves the rewind count at one above the start.
            Assert.Equal(rewinds + 1, GameManager.Instance.Inventory.AvailableRewinds);
        }
        finally
        {
            _menu.HideUIView("Friends");
            LogOut();
        }
    }

    [Fact]
    public void ChallengingAFriendReservesAnIdUploadsTheGhostAndFillsTheChallenge()
    {
        LogIn();
        try
        {
            ScoreChallenge challenge = ScoreChallenge.CreateScoreChallenge("C01L02", 1500, Anna);
            Error? result = null;
            // What the level end does with an outgoing challenge (GameManager.FinishChallenge).
            Challenges.CreateChallengeWithRequest(challenge, new List<Hashtable> { Run(1.5, 2.5) }, (error, values) => result = error);
            GameFixture.RunUntil(() => result != null);

            Assert.Equal(Error.None, result);
            StoredChallenge stored = _fixture.Server.Challenges.Single(c => c.ChallengeId == challenge.ChallengeId);
            // The server row must hold type 0, both ids, the sender as first name plus initial,
            // the data as level/score, and status and winner 0, since the challenge is not yet
            // played.
            Assert.Equal(new object[] { 0, Tom, Anna, "Tom M.", "C01L02/1500", 0, 0 },
                new object[] { stored.Type, stored.StarterUserId, stored.TargetUserId, stored.SenderName, stored.Data, stored.Status, stored.Winner });
            // The server keys ghost files by the stored GhostFile name plus ".ghost".
            JsonNode ghost = ReadGhostFile(_fixture.Server.ChallengeGhostFiles[stored.GhostFile + ".ghost"]);
            // Reading the second snapshot's first body back checks that the run survived the JSON,
            // UTF-16 and zip steps.
            Assert.Equal(2.5, ghost["ghost_data"][1]["extra_lerpings"][0]["x"].GetValue<double>());
            // After creating the challenge, the manager's list comes to include it, so the wait
            // also covers that reload.
            GameFixture.RunUntil(() => Challenges.Challenges.Any(c => c.ChallengeId == stored.ChallengeId));
        }
        finally
        {
            LogOut();
        }
    }

    [Fact]
    public void AReceivedChallengeIsPlayedAfterThePreviewOfTheFriendsGhostAndShowsItsResult()
    {
        LogIn();
        try
        {
            StoredChallenge stored = SeedChallenge(Anna, Tom, "C01L03/2000");
            ChallengesView view = View<ChallengesView>("Challenges");
            _menu.ShowUIView("Challenges");
            // Cards appear only once the challenges are loaded from the server, so the test waits
            // for this challenge's card.
            GameFixture.RunUntil(() => Card(view, stored.ChallengeId) != null);
            ChallengeCard card = Card(view, stored.ChallengeId);
            Assert.Equal(new[] { "Anna", "Tom", "Beat 2000 points on level C01L03" },
                new[] { card.ChallengerNameLabel.text, card.ChallengeeNameLabel.text, card.ChallengeDescriptionLabel.text });
            Assert.True(card.PlayButton.gameObject.activeSelf);

            // The expectation is set before Play is pressed, so LevelScene builds the scene the
            // game's transition loads.
            LevelScene scene = LevelScene.Expect("C01L03");
            card.OnPlayButtonPressed();
            scene.WaitUntilReady();
            scene.TapLoadingScreen();
            // The preview: the camera follows Anna's ghost, downloaded and replayed, with only the
            // preview's view shown.
            YetiGhost ghost = UnityEngine.Object.FindObjectOfType<YetiGhost>();
            Assert.Same(scene.Root.transform, ghost.Transform.parent);
            Assert.Same(ghost.Transform, scene.GameCamera.Target);
            EngineLoop.RunFrames(30);
            // Run(0, 50, 100) moves ten x units per second, and 30 frames at 30 per second is one
            // second, so the replayed ghost is near x 10.
            Assert.InRange(ghost.MainRigidbody.transform.position.x, 9f, 11f);
            UIManager ui = LevelScene.LevelUI();
            Assert.True(ui.IsUIViewVisible("GhostPreview") && !ui.IsUIViewVisible("Stats"));

            // A tap ends it, and the player's ride begins.
            Input.SetTouchesForTest(new Touch(0, new Vector2(300f, 200f), TouchPhase.Began));
            EngineLoop.RunFrame();
            Input.SetTouchesForTest(new Touch(0, new Vector2(300f, 200f), TouchPhase.Ended));
            EngineLoop.RunFrame();
            Input.SetTouchesForTest();
            GameFixture.RunUntil(() => !GameManager.Instance.ShowGhostPreview && !GameManager.Instance.TransitionManager.TransitionInProgress);
            Assert.Same(scene.YetiPlayer.Transform, scene.GameCamera.Target);
            Assert.True(ui.IsUIViewVisible("Stats") && !ui.IsUIViewVisible("GhostPreview"));
            // Entering the end trigger with the player's own rigidbody finishes the level the way
            // the ride would.
            scene.End.OnTriggerEnter(scene.YetiPlayer.MainRigidbody.GetComponent<Collider>());

            ChallengeResultView result = ui.GetUIView("ChallengeResult").GetComponent<ChallengeResultView>();
            GameFixture.RunUntil(() => result.WonLostLabel.text != string.Empty && result.transform.Find("Panel").gameObject.activeSelf);
            Assert.Equal("You lost!", result.WonLostLabel.text);
            Assert.Equal("2000 points", result.Challenged.Label.text);
            // The result is posted to the server after the view shows, so the stored status and
            // winner are awaited and not read at once.
            GameFixture.RunUntil(() => stored.Status == 2);
            Assert.Equal(1, stored.Winner);

            result.OnContinueButtonClicked();
            GameFixture.RunUntil(() => GameManager.Instance.LevelManager == null && LevelScene.MenuUI() != null);
        }
        finally
        {
            // GhostFile is cleared so that no later level loads this ghost. BackToMenu builds a
            // new menu, which _menu must then point to.
            GameManager.Instance.GhostFile = null;
            LevelScene.BackToMenu();
            _menu = LevelScene.MenuUI();
            _menu.HideUIView("Challenges");
            LogOut();
        }
    }

    [Fact]
    public void DeletedChallengeLeavesTheListAndStaysHiddenAfterAReload()
    {
        LogIn();
        try
        {
            StoredChallenge stored = SeedChallenge(Ben, Tom, "C01L05/900");
            ChallengesView view = View<ChallengesView>("Challenges");
            _menu.ShowUIView("Challenges");
            GameFixture.RunUntil(() => Card(view, stored.ChallengeId) != null);

            Card(view, stored.ChallengeId).OnDeleteButtonPressed();
            GameFixture.RunUntil(() => Card(view, stored.ChallengeId) == null);

            // The deletion is kept only in the saved statistics; the next assert shows the server
            // still holds the challenge.
            Assert.Contains(stored.ChallengeId, SavedStatistics()["deleted_challenges"].AsArray().Select(id => id.GetValue<int>()));
            Assert.Contains(stored, _fixture.Server.Challenges);
            var loaded = false;
            // The handler is subscribed before the view is reopened, so the wait catches the
            // reload that reopening starts. The missing card then shows the saved deletion
            // filtering the server's list.
            ChallengeManager.ChallengeLoadedDelegate onLoaded = (manager, eventArgs) => loaded = true;
            Challenges.ChallengesLoadedEvent += onLoaded;
            _menu.HideUIView("Challenges");
            _menu.ShowUIView("Challenges");
            GameFixture.RunUntil(() => loaded);
            Challenges.ChallengesLoadedEvent -= onLoaded;
            Assert.Null(Card(view, stored.ChallengeId));
        }
        finally
        {
            _menu.HideUIView("Challenges");
            LogOut();
        }
    }

    [Fact]
    public void CompletingAChallengeTheServerNoLongerHoldsReportsAFailedPost()
    {
        LogIn();
        try
        {
            StoredChallenge stored = SeedChallenge(Anna, Tom, "C01L04/100");
            Challenges.LoadAllChallenges();
            GameFixture.RunUntil(() => Challenges.Challenges.Any(c => c.ChallengeId == stored.ChallengeId));
            // Anna has withdrawn it meanwhile: update_challenge answers success false.
            _fixture.Server.Challenges.Remove(stored);

            Error? result = null;
            Challenges.CompleteChallenge(stored.ChallengeId, ScoreChallenge.BuildValueString("C01L04", 50), (error, values) => result = error);
            GameFixture.RunUntil(() => result != null);

            Assert.Equal(Error.PostFailed, result);
        }
        finally
        {
            LogOut();
        }
    }

    [Fact]
    public void ATieInAScoreOrTimeChallengeIsADrawThatNeitherPlayerWins()
    {
        Challenge[] ties =
        {
            ScoreChallenge.CreateScoreChallenge("C01L01", 1000, Anna),
            TimeChallenge.CreateTimeChallenge("C01L01", 42.5f, Anna),
            SuperTimeChallenge.CreateSuperTimeChallenge(1, 300f, Anna)
        };
        // Each value string carries exactly the target stored in the matching challenge, so every
        // Complete sees an equal result.
        string[] values = { "C01L01/1000", TimeChallenge.BuildValueString("C01L01", 42.5f), TimeChallenge.BuildValueString("C01L09", 300f) };

        for (int i = 0; i < ties.Length; i++)
        {
            ties[i].ChallengeStarterId = Tom;
            // Complete returns false for a draw, and IsWinner is false for both players.
            Assert.False(ties[i].Complete(Anna, values[i]));
            Assert.Equal(ChallengeWinner.Draw, ties[i].Winner);
            Assert.False(ties[i].IsWinner(Tom) || ties[i].IsWinner(Anna));
        }
    }

    [Fact]
    public void TheBestFriendsGhostIsRacedAndBeatingItGivesTheGiftAndTheResult()
    {
        LogIn();
        try
        {
            // Anna's game uploads her run at the level end the way LevelManager.EndProcedure does.
            CoroutineStarter.Instance.StartCoroutine(GameManager.Instance.DatabaseConnection.UpdateMultiplayerGhost(Anna, "C03L01", 4200, 61.5f, Run(0, 50, 100), null));
            GameFixture.RunUntil(() => _fixture.Server.MultiplayerGhosts.Any(g => g.FacebookId == Anna && g.LevelName == "C03L01"));

            // The level start fetches her ghost, downloads it and replays it beside the player.
            LevelScene scene = LevelScene.Play(_fixture, 3, 1);
            YetiGhost ghost = UnityEngine.Object.FindObjectOfType<YetiGhost>();
            Assert.Same(scene.Root.transform, ghost.Transform.parent);
            EngineLoop.RunFrames(30);
            // The same ten-units-per-second run, replayed for one second, puts the ghost near x
            // 10.
            Assert.InRange(ghost.MainRigidbody.transform.position.x, 9f, 11f);

            // Faster than Anna: the gift, then the result.
            scene.End.OnTriggerEnter(scene.YetiPlayer.MainRigidbody.GetComponent<Collider>());
            UIManager ui = LevelScene.LevelUI();
            MultiplayerGiftView gift = ui.GetUIView("MultiplayerGift").GetComponent<MultiplayerGiftView>();
            GameFixture.RunUntil(() => ui.IsUIViewVisible(gift) && gift.transform.Find("Panel").gameObject.activeSelf);
            Assert.StartsWith("You won ", gift.RewardLabel.text);
            gift.OnOpenClicked();
            gift.OnClaimButtonClicked();
            Inventory inventory = GameManager.Instance.Inventory;
            int[] claimed = { inventory.AvailableCoins, inventory.AvailableRewinds, inventory.AvailableUpgradeKits };
            // A second claim changes no inventory value, so the gift pays out once.
            gift.OnClaimButtonClicked();
            Assert.Equal(claimed, new[] { inventory.AvailableCoins, inventory.AvailableRewinds, inventory.AvailableUpgradeKits });
            MultiplayerResultView result = ui.GetUIView("MultiplayerResult").GetComponent<MultiplayerResultView>();
            GameFixture.RunUntil(() => ui.IsUIViewVisible(result) && result.transform.Find("Panel").gameObject.activeSelf);
            Assert.Equal("You were faster than ANNA! Let her know!", result.DescriptionLabel.text);
            Assert.Equal("+100", result.CoinsLabel.text);
            // After the race, the player's own run is uploaded as a ghost for the same level.
            GameFixture.RunUntil(() => _fixture.Server.MultiplayerGhosts.Any(g => g.FacebookId == Tom && g.LevelName == "C03L01"));
        }
        finally
        {
            GameManager.Instance.GhostFile = null;
            LevelScene.BackToMenu();
            _menu = LevelScene.MenuUI();
            LogOut();
        }
    }

    [Fact]
    public void PostedScoreJoinsTheFriendsAndWorldLeaderboardsOfTheLevel()
    {
        LogIn();
        try
        {
            const string level = "C02L07";
            // Three seeded scores: a friend with the game, a friend without it, and a user who is
            // no friend at all.
            _fixture.Server.LeaderboardEntries.Add(new LeaderboardEntry { FacebookId = Anna, LevelName = level, Value = 4000 });
            _fixture.Server.LeaderboardEntries.Add(new LeaderboardEntry { FacebookId = Clara, LevelName = level, Value = 5000 });
            _fixture.Server.LeaderboardEntries.Add(new LeaderboardEntry { FacebookId = 999001, LevelName = level, Value = 9000 });

            bool? posted = null;
            FacebookLeaderboards.PostScore(level, 2500, (success, values) => posted = success);
            GameFixture.RunUntil(() => posted != null);
            Assert.True(posted);
            Assert.Contains(_fixture.Server.LeaderboardEntries, e => e.FacebookId == Tom && e.LevelName == level && e.Value == 2500);

            ILeaderboard friends = null;
            ILeaderboard world = null;
            FacebookLeaderboards.GetFriendsLeaderboard(level, (success, board, values) => friends = board);
            FacebookLeaderboards.GetWorldLeaderboard(level, (success, board, values) => world = board);
            GameFixture.RunUntil(() => friends != null && world != null);

            // The friends board holds only the friend with the game and the player, highest first.
            // The friend without the game and her 5000 are left out.
            Assert.Equal(new[] { "100002:4000", "100001:2500" }, friends.Scores.Select(s => s.User.UserId + ":" + s.ScoreValue));
            // The world board holds every entry for the level, in descending value: 9000, 5000,
            // 4000, 2500.
            Assert.Equal(new[] { "999001", "100004", "100002", "100001" }, world.Scores.Select(s => s.User.UserId));
        }
        finally
        {
            LogOut();
        }
    }

    [Fact]
    public void RankUpSendsTheStarsPaysCoinsAndTellsFriendsWhoseRanksTheFriendsListReads()
    {
        LogIn();
        try
        {
            _fixture.Server.RankStars[Anna] = 10;
            FriendsView friends = View<FriendsView>("Friends");
            _menu.ShowUIView("Friends");
            EngineLoop.RunFrame();
            FriendCard anna = FriendCards(friends).Single(c => c.User.UserId == Anna);
            // The friend's card shows the rank derived from the 10 stars seeded on the server,
            // once the rank request answers.
            GameFixture.RunUntil(() => anna.RankLabel.text == "3");
            _menu.HideUIView("Friends");

            int rank = RankManager.CurrentRank;
            int coins = GameManager.Instance.Inventory.AvailableCoins;
            // TotalStars minus CurrentStars is the total at which the current rank began, and
            // adding the stars needed lands exactly on the next rank. For example, 25 - 5 + 20 =
            // 40.
            int stars = RankManager.TotalStars - RankManager.CurrentStars + RankManager.GetStarsNeededForNextRank(rank);
            RankUpArgs rankUp = null;
            // The handler is attached only around the setter, so the event must fire inside the
            // TotalStars setter itself.
            RankManager.RankUpDelegate onRankUp = eventArgs => rankUp = eventArgs;
            RankManager.RankUpEvent += onRankUp;
            RankManager.TotalStars = stars;
            RankManager.RankUpEvent -= onRankUp;

            Assert.Equal(rank + 1, rankUp.NewRank);
            // The payout is 500 coins times the new rank; rank 2 to 3, for example, pays 1500.
            Assert.Equal(coins + 500 * (rank + 1), GameManager.Instance.Inventory.AvailableCoins);
            string message = "Tom M. just reached rank " + (rank + 1) + " in the game!";
            GameFixture.RunUntil(() => _fixture.Server.SentNotifications.Any(n => n.Message == message));
            // The notice goes only to the friends who play the game, and the server then stores
            // the player's new star total.
            Assert.Equal(new[] { Anna, Ben }, _fixture.Server.SentNotifications.Last(n => n.Message == message).Receivers);
            GameFixture.RunUntil(() => _fixture.Server.RankStars.GetValueOrDefault(Tom) == stars);
        }
        finally
        {
            _menu.HideUIView("Friends");
            LogOut();
        }
    }

    [Fact]
    public void DeviceTokenReceivedWhileLoggedOutIsSentAtTheNextLogin()
    {
        UnityEngine.Object.FindObjectOfType<NativeListener>().TokenReceived("gcm-token-7");
        // A token received while logged out is not stored: the saved DeviceToken stays "-1".
        Assert.Equal("-1", _fixture.SavedPrefs()["Strings"]["DeviceToken"].GetValue<string>());

        LogIn();
        try
        {
            // The login sends the held token to the server and saves it in the PlayerPrefs.
            GameFixture.RunUntil(() => _fixture.Server.DeviceTokens.ContainsKey(Tom));
            Assert.Equal("gcm-token-7", _fixture.Server.DeviceTokens[Tom]);
            Assert.Equal("gcm-token-7", _fixture.SavedPrefs()["Strings"]["DeviceToken"].GetValue<string>());
        }
        finally
        {
            LogOut();
        }
    }

    private T View<T>(string name) where T : Component
    {
        // Views are looked up on the current _menu, so after a level this depends on _menu having
        // been reassigned.
        return _menu.GetUIView(name).GetComponent<T>();
    }

    /// <summary>
    /// Logs in with the Facebook options view's connect button.
    /// </summary>
    private void LogIn()
    {
        // Shows the options view first, so its connect handler runs on an active view; then waits
        // frames until the session exists.
        _menu.ShowUIView("FacebookOptions");
        View<FacebookOptionsView>("FacebookOptions").OnConnectButtonClicked();
        GameFixture.RunUntil(() => YetiFacebook.IsLoggedIn);
    }

    private void LogOut()
    {
        // Disconnects within the call and hides the options view. The finally blocks rely on this
        // to leave no session behind.
        View<FacebookOptionsView>("FacebookOptions").OnDisconnectButtonClicked();
        _menu.HideUIView("FacebookOptions");
    }

    /// <summary>
    /// A challenge a friend's game has created on the server, with its ghost file: a run from x 0
    /// to 100 in ten seconds.
    /// </summary>
    private StoredChallenge SeedChallenge(long starter, long target, string data)
    {
        // NextChallengeId is post-incremented, so each seeded challenge gets a new id. GhostFile
        // is the same for every seed, so each seed overwrites the same ghost file key.
        var challenge = new StoredChallenge
        {
            ChallengeId = _fixture.Server.NextChallengeId++,
            StarterUserId = starter,
            TargetUserId = target,
            Data = data,
            GhostFile = "20240101120000000"
        };
        _fixture.Server.Challenges.Add(challenge);
        // The run is encoded with MiniJSON, turned into UTF-16 bytes and zipped under the entry
        // "ghost", the format ReadGhostFile expects.
        _fixture.Server.ChallengeGhostFiles[challenge.GhostFile + ".ghost"] = SharpZipWrapper.CreateZip(Encoding.Unicode.GetBytes(MiniJSON.JsonEncode(Run(0, 50, 100))), "ghost");
        return challenge;
    }

    /// <summary>
    /// A recorded run as LevelManager.GetGhostData gives it: the equipment (the standard board and
    /// skin) and a snapshot every five seconds, the yeti's twelve rigidbodies at x.
    /// </summary>
    private static Hashtable Run(params double[] xs)
    {
        // One snapshot per x value, five seconds apart: Run(0, 50, 100) gives times 0, 5 and 10
        // with x 0, 50 and 100. Every one of the twelve bodies gets the same x, with y set to -x.
        var snapshots = new ArrayList();
        for (int i = 0; i < xs.Length; i++)
        {
            var bodies = new ArrayList();
            for (int body = 0; body < 12; body++)
            {
                bodies.Add(new Hashtable { { "x", xs[i] }, { "y", -xs[i] }, { "z", 0 } });
            }
            snapshots.Add(new Hashtable { { "time", 5 * i }, { "extra_lerpings", bodies }, { "extra", new ArrayList { false, true, "Default" } } });
        }
        return new Hashtable { { "equipment", new ArrayList { 31, 36 } }, { "ghost_data", snapshots } };
    }

    /// <summary>
    /// A ghost file as the server keeps it: a zip with the one entry "ghost", UTF-16 JSON.
    /// </summary>
    private static JsonNode ReadGhostFile(byte[] zip)
    {
        // Assert.Single fails if the zip holds any entry besides "ghost". The entry is decoded as
        // UTF-16, matching how SeedChallenge writes it.
        using (var file = new ZipFile(new MemoryStream(zip)))
        {
            ZipEntry entry = Assert.Single(file.Cast<ZipEntry>());
            Assert.Equal("ghost", entry.Name);
            using (var reader = new StreamReader(file.GetInputStream(entry), Encoding.Unicode))
            {
                return JsonNode.Parse(reader.ReadToEnd());
            }
        }
    }

    private static FriendCard[] FriendCards(FriendsView friends)
    {
        return friends.Grid.GetComponentsInChildren<FriendCard>();
    }

    private static ChallengeCard Card(ChallengesView view, int challengeId)
    {
        // FirstOrDefault yields null while the card is absent, which lets RunUntil wait both for a
        // card to appear and for it to go.
        return view.TableContainer.GetComponentsInChildren<ChallengeCard>().FirstOrDefault(c => c.Challenge.ChallengeId == challengeId);
    }

    private JsonNode SavedStatistics()
    {
        // Reads the file on disk, so asserts on it hold only once the game has written its
        // statistics.
        return JsonNode.Parse(File.ReadAllText(Path.Combine(_fixture.DataPath, "SaveData", "Statistics.json")));
    }
}
