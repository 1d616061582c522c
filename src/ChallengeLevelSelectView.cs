/*
 * Drives the shared level load view in challenge mode. Showing this view switches that view to
 * challenge mode and shows it, and hiding this view hides it too. Leaving by back or by continue
 * restores story mode.
 */
using UnityEngine;

public class ChallengeLevelSelectView : NGUIView {

	public LevelLoadView LevelLoadView;

	#region properties
	public bool Levels { get; set; }
	#endregion

	protected override void Show (UIViewVisibilityState previousVisibilityState) {
		base.Show(previousVisibilityState);
		LevelLoadView.Mode = global::LevelLoadView.LevelSelectMode.Challenge;
		UIManager.ShowUIView (LevelLoadView.Name);
	}

	protected override void Hide (UIViewVisibilityState previousVisibilityState) {
		base.Hide(previousVisibilityState);
		UIManager.HideUIView(LevelLoadView.Name, true);
	}

	public override void Update () {
		base.Update();
		// Escape acts as the back button only while this view is Visible.
		if (VisibilityState == UIViewVisibilityState.Visible && Input.GetKeyDown(KeyCode.Escape)) {
			OnBackButtonClicked();
		}
	}

	public void OnBackButtonClicked () {
		UIManager.HideUIView(Name, true);
		LevelLoadView.Mode = global::LevelLoadView.LevelSelectMode.Story;
		UIManager.HideUIView(LevelLoadView.Name, true);
		UIManager.ShowUIView ("ChallengeSelect");
	}

	/// <summary>
	/// Instead of returning to type selection, starts the pending outgoing challenge.
	/// </summary>
	public void CloseAndContinue () {
		UIManager.HideUIView(Name, true);
		LevelLoadView.Mode = global::LevelLoadView.LevelSelectMode.Story;
		FennoRo.GamePlay.GameManager.Instance.StartOutgoingChallenge ();
	}
}
