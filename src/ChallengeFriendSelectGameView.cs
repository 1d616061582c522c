/*
 * Friend picker used after a level. Sending builds a score or time challenge for the selected
 * friend from the current level's score or play time, and posts it together with the level's ghost
 * data. It then shows the level end view, whose challenge button is marked as sending and receives
 * the creation callback.
 */
using FennoRo.GamePlay;
using FennoRo.Network;
using UnityEngine;

public class ChallengeFriendSelectGameView : ChallengeFriendSelectView {

	public void SendPressed () {
		if(SelectedFriend == null)
			return;

		Challenge challenge;
		switch(ChallengeType) {
			case ChallengeType.BeatTheScore:
				challenge = ScoreChallenge.CreateScoreChallenge(GameManager.Instance.CurrentLevelName, GameManager.Instance.LevelManager.Score, SelectedFriend.User.UserId);
				break;
			case ChallengeType.TimeAttack:
				challenge = TimeChallenge.CreateTimeChallenge(GameManager.Instance.CurrentLevelName, GameManager.Instance.LevelManager.PlayTime, SelectedFriend.User.UserId);
				break;
			// Any other challenge type logs an error and leaves this view open without sending.
			default:
				Debug.LogError("Challenge type not supported.");
				return;
		}

		LevelEndView endView = UIManager.GetUIView ("LevelEnd").GetComponent<LevelEndView> ();
		endView.ChallengeButton.SendingChallenge = true;
		NetworkManager.Instance.ChallengeManager.CreateChallengeWithRequest(challenge, new System.Collections.Generic.List<System.Collections.Hashtable>() { GameManager.Instance.LevelManager.GetGhostData() }, endView.ChallengeButton.ChallengeCreated);
		HideView (endView.Name);
	}

	public void OnBackButtonClicked () {
		HideView("ChallengeSelect");
	}

	private void HideView(string viewToShow) {
		UIManager.ShowUIView ("DarkFadeLayer");
		UIManager.HideUIView ("WhiteFadeLayer", true);
		UIManager.ShowUIView (viewToShow);
		UIManager.HideUIView (Name, true);
	}
}
