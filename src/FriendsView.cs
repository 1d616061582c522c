/*
 * Lists Facebook friends as cards in a scrollable grid, where each card can invite a friend or
 * start a challenge. A badge shows how many unfinished challenges target the current user. Cards
 * are rebuilt on each Show and on search input. The invite callback marks the card that sent it. A
 * challenge opens the challenge-select view and hides this one. Back, by button or Escape, shows
 * either one-off override views or the configured exit views.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RalviTra.Library.Social.Facebook;
using UnityEngine;
using FennoRo.GamePlay;
using FennoRo.Network;

public class FriendsView : NGUIView {
    public GameObject FriendCard;

    public UILabel UnplayedChallengesLabel;
    public GameObject UnplayedChallengesDot;

    public UIGrid Grid;
    public UIDraggablePanel DraggablePanel;

    public ChallengeSelectView ChallengeSelectView;

    public List<string> ViewsToShowOnExit = new List<string>();

    public List<string> OverrideViews { get; set; }

    private readonly List<FriendCard> _friendCards = new List<FriendCard>();

    /// <summary>
    /// Unsubscribes from the challenge manager and from every card, so none of them keeps calling
    /// handlers on this destroyed view.
    /// </summary>
    public override void OnDestroy() {
        base.OnDestroy();

        NetworkManager.Instance.ChallengeManager.ChallengesLoadedEvent -= new ChallengeManager.ChallengeLoadedDelegate(this.OnChallengesLoadedEvent);

        foreach (FriendCard card in this._friendCards) {
            card.ChallengedEvent -= new FriendCard.ChallengedDelegate(this.FriendChallenged);
            card.InvitedEvent -= new FriendCard.InvitedDelegate(this.FriendInvited);
        }
        this._friendCards.Clear();
    }

    // Use this for initialization
    public override void Awake() {
        base.Awake();

        if (this.FriendCard == null) {
            Debug.LogError("Error in ChallengeSelectView: FriendCard not set in the inspector.", this.gameObject);
        }

        if (this.Grid == null) {
            Debug.LogError("Error in FriendsView: Grid not set in the inspector.", this.gameObject);
        }

        if (this.DraggablePanel == null) {
            Debug.LogError("Error in FriendsView: DraggablePanel not set in the inspector.", this.gameObject);
        }

        if (this.ChallengeSelectView == null) {
            Debug.LogError("Error in FriendsView: ChallengeSelectView not set in the inspector.", this.gameObject);
        }

        // Without the dot there is nothing to update, and the handler would return early anyway.
        if (this.UnplayedChallengesDot != null) {
            NetworkManager.Instance.ChallengeManager.ChallengesLoadedEvent += new ChallengeManager.ChallengeLoadedDelegate(this.OnChallengesLoadedEvent);
        }
    }

    protected override void Show(UIViewVisibilityState previousVisibilityState) {
        base.Show(previousVisibilityState);
        this.CreateCards(FacebookTF.Instance.FriendsDataWithApp);
        // Refreshes the badge right away from the already loaded challenges by passing a success
        // result, instead of waiting for the next load event.
        OnChallengesLoadedEvent(NetworkManager.Instance.ChallengeManager, new ChallengesLoaded(true));
    }

    private void OnChallengesLoadedEvent(ChallengeManager manager, ChallengesLoaded eventArgs) {
        if (this.UnplayedChallengesDot == null) {
            return;
        }

        if (eventArgs.Success) {
            // Counts only unfinished challenges aimed at the current user. For example, 3 such
            // challenges activate the dot labelled "3", while zero or a failed load hides it.
            int count = manager.UncompletedChallenges.Count(c => c.ChallengeTargetId ==
                FacebookTF.Instance.CurrentUserId);
            if (count > 0) {
                this.UnplayedChallengesDot.SetActive(true);
                this.UnplayedChallengesLabel.text = count.ToString(CultureInfo.InvariantCulture);
            } else {
                this.UnplayedChallengesDot.SetActive(false);
            }
        } else {
            this.UnplayedChallengesDot.SetActive(false);
        }
    }

    /// <summary>
    /// Rebuilds every card from the given friends. The old cards are unsubscribed and destroyed
    /// immediately, so the grid reposition below sees only the new children.
    /// </summary>
    private void CreateCards(IEnumerable<FacebookUser> friends) {
        this.DraggablePanel.ResetPosition();

        foreach (FriendCard card in _friendCards) {
            card.ChallengedEvent -= new FriendCard.ChallengedDelegate(this.FriendChallenged);
            card.InvitedEvent -= new FriendCard.InvitedDelegate(this.FriendInvited);
            DestroyImmediate(card.GameObject);
        }
        this._friendCards.Clear();

        // The sort key is "First Last", so friends are ordered by first name and then by last
        // name.
        friends = friends.OrderBy(f => f.FirstName + " " + f.LastName);
        foreach (FacebookUser friend in friends) {
            GameObject card = Instantiate(this.FriendCard) as GameObject;
            // A failure stops the loop, keeping the cards made so far, and skips the grid
            // reposition.
            if (card == null) {
                Debug.LogError("Could not create friend cards: instantiate failed.");
                return;
            }

            FriendCard cardScript = card.GetComponent<FriendCard>();
            if (cardScript == null) {
                Debug.LogError("Could not create friend cards: friend card does not have FriendCard script attached.");
                return;
            }

            cardScript.Transform.parent = this.Grid.transform;
            cardScript.Transform.localScale = Vector3.one;

            cardScript.User = friend;

            cardScript.ChallengedEvent += this.FriendChallenged;
            cardScript.InvitedEvent += this.FriendInvited;

            this._friendCards.Add(cardScript);
        }

        this.Grid.Reposition();
        this.DraggablePanel.ResetPosition();
    }

    private void FriendInvited(FriendCard sender, FriendEventArgs eventArgs) {
        string name = FacebookTF.Instance.CurrentUserData.FirstName;
        FacebookTF.Instance.SendGameRequest("Play with " + name + "!", "Come play Yeti, Set, Go! with me.",
            new List<long> { eventArgs.User.UserId }, string.Empty, this.RequestDone, sender);
    }

    /// <summary>
    /// Marks the invited card only when the request succeeded and the first extra value is the
    /// FriendCard passed as sender in FriendInvited.
    /// </summary>
    private void RequestDone(bool success, params object[] values) {
        if (!success) {
            return;
        }

        if (values.Length < 1) {
            return;
        }

        FriendCard card = values[0] as FriendCard;
        if (card == null) {
            return;
        }

        card.InviteSent();
    }

    private void FriendChallenged(FriendCard sender, FriendEventArgs eventArgs) {
        this.ChallengeSelectView.Challenged = eventArgs.User;
        this.UIManager.ShowUIView(this.ChallengeSelectView.Name);
        this.UIManager.HideUIView(this.Name, true);
    }

    /// <summary>
    /// With empty text, the friends who have the app are restored. With one or two characters, the
    /// current cards stay as they are. With three or more, all friends are filtered by a
    /// case-insensitive substring of the full name, so "ann" matches "Joanna Smith".
    /// </summary>
    public void OnInputChanged(string text) {
        if (string.IsNullOrEmpty(text)) {
            this.CreateCards(FacebookTF.Instance.FriendsDataWithApp);
            return;
        }

        if (text.Length < 3) {
            return;
        }

        List<FacebookUser> res = FacebookTF.Instance.FriendsData.FindAll(
            f => (f.FirstName + " " + f.LastName).ToLowerInvariant().Contains(text.ToLowerInvariant()));

        this.CreateCards(res);
    }

    public override void Update() {
        base.Update();

        if (this.VisibilityState == UIViewVisibilityState.Visible && Input.GetKeyDown(KeyCode.Escape)) {
            this.OnBackButtonClicked();
        }
    }

    public void OnBackButtonClicked() {
        GameManager.Instance.OutgoingChallenge = null;

        // Override views are used once and then cleared, so the next exit falls back to
        // ViewsToShowOnExit.
        if (this.OverrideViews != null && this.OverrideViews.Count > 0) {
            foreach (string view in OverrideViews) {
                this.UIManager.ShowUIView(view);
            }
            this.OverrideViews = null;
        } else {
            foreach (string view in this.ViewsToShowOnExit) {
                this.UIManager.ShowUIView(view);
            }
        }

        this.UIManager.HideUIView(this.Name, true);
    }

    public void ChallengesClicked() {
        this.UIManager.ShowUIView("Challenges");
        this.UIManager.HideUIView(this.Name, true);
    }
}
