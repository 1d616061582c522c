/*
 * Friend picker reached from the menu: sending sets the selected friend as target of the pending
 * outgoing challenge and starts it.
 */
using FennoRo.GamePlay;

public class ChallengeFriendSelectMenuView : ChallengeFriendSelectView {

	public void OnBackButtonClicked () {
		UIManager.ShowUIView ("ChallengeLevelSelect");
		UIManager.HideUIView (Name, true);
	}

	public void SendPressed () {
		if(SelectedFriend == null)
			return;

		GameManager.Instance.OutgoingChallenge.ChallengeTargetId = SelectedFriend.User.UserId;
		GameManager.Instance.StartOutgoingChallenge ();
	}
}
