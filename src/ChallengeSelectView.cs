/*
 * Lets the player pick a challenge type against the Challenged user. Score and time challenges
 * picked while a LevelManager exists are built from that level's score or play time and sent at
 * once with its ghost data. In the other cases, and always for super time and Yeti challenges, an
 * empty challenge becomes GameManager's outgoing challenge, and the level select view opens to
 * choose a level. Back clears both the pending challenge and the target.
 */
using RalviTra.Library.Social.Facebook;
using FennoRo.GamePlay;
using UnityEngine;
using FennoRo.Network;
using System.Collections;
using System.Collections.Generic;

public class ChallengeSelectView : NGUIView {

	public ChallengeLevelSelectView LevelSelectView;

	#region Properties
	public FacebookUser Challenged { get; set; }
	#endregion

	public void ScoreChallengeClicked () {
		// Without a LevelManager there is no level result to send, so a level is chosen first.
		// Levels is set true here and for time challenges, and false for the super time and Yeti
		// types.
		if(GameManager.Instance.LevelManager == null) {
			GameManager.Instance.OutgoingChallenge = new ScoreChallenge();
			GameManager.Instance.OutgoingChallenge.ChallengeTargetId = Challenged.UserId;
			LevelSelectView.Levels = true;
			UIManager.ShowUIView("ChallengeLevelSelect");
			UIManager.HideUIView(Name, true);
		} else {
			SendChallenge(ScoreChallenge.CreateScoreChallenge(GameManager.Instance.CurrentLevelName, GameManager.Instance.LevelManager.Score, Challenged.UserId));
		}
	}

	public void TimeChallengeClicked () {
		if(GameManager.Instance.LevelManager == null) {
			GameManager.Instance.OutgoingChallenge = new TimeChallenge();
			GameManager.Instance.OutgoingChallenge.ChallengeTargetId = Challenged.UserId;
			LevelSelectView.Levels = true;
			UIManager.ShowUIView("ChallengeLevelSelect");
			UIManager.HideUIView(Name, true);
		} else {
			SendChallenge(TimeChallenge.CreateTimeChallenge(GameManager.Instance.CurrentLevelName, GameManager.Instance.LevelManager.PlayTime, Challenged.UserId));
		}
	}

	public void SuperTimeChallengeClicked () {
		GameManager.Instance.OutgoingChallenge = new SuperTimeChallenge();
		// Challenged must be set before these handlers run; if it is null, reading UserId throws.
		GameManager.Instance.OutgoingChallenge.ChallengeTargetId = Challenged.UserId;
		LevelSelectView.Levels = false;
		UIManager.ShowUIView("ChallengeLevelSelect");
		UIManager.HideUIView(Name, true);
	}

	public void YetiChallengeClicked () {
		GameManager.Instance.OutgoingChallenge = new YetiChallenge();
		GameManager.Instance.OutgoingChallenge.ChallengeTargetId = Challenged.UserId;
		LevelSelectView.Levels = false;
		UIManager.ShowUIView("ChallengeLevelSelect");
		UIManager.HideUIView(Name, true);
	}

	public override void Update () {
		base.Update();
		if (VisibilityState == UIViewVisibilityState.Visible && Input.GetKeyDown(KeyCode.Escape)) {
			OnBackButtonClicked();
		}
	}

	public void OnBackButtonClicked () {
		GameManager.Instance.OutgoingChallenge = null;
		Challenged = null;
		UIManager.ShowUIView ("Friends");
		UIManager.HideUIView (Name, true);
	}

	private void SendChallenge(Challenge challenge) {
		LevelEndView endView = UIManager.GetUIView ("LevelEnd").GetComponent<LevelEndView> ();
		// The button is flagged as sending before the request, and its ChallengeCreated receives
		// the result. Then the view fades over to the level end screen.
		endView.ChallengeButton.SendingChallenge = true;
		NetworkManager.Instance.ChallengeManager.CreateChallengeWithRequest(challenge, new List<Hashtable>() { GameManager.Instance.LevelManager.GetGhostData() }, endView.ChallengeButton.ChallengeCreated);
		UIManager.ShowUIView ("DarkFadeLayer");
		UIManager.HideUIView ("WhiteFadeLayer", true);
		UIManager.ShowUIView (endView.Name);
		UIManager.HideUIView (Name, true);
	}
}
