/*
 * Runs the pause menu during a level: restart, settings, store, and leaving to the start menu.
 * Leaving while an incoming challenge is active first opens a MessageBox. Its Ok callback forfeits
 * the challenge over the network and then does the same teardown as a plain exit. Its Back
 * callback brings the menu back with the overlay that fits the level state. Each path that leaves
 * the level turns input off and hides every view before it switches scenes or state.
 */
using RalviTra.Library.Audio;
using UnityEngine;
using FennoRo.GamePlay;
using FennoRo.Network;

public class InGameMenuView : NGUIView
{
	public GameObject RestartButton;
	public MessageBox MessageBox;

	protected override void Show(UIViewVisibilityState previousVisibilityState)
	{
		base.Show(previousVisibilityState);

		this.EnableInputControls();

		AudioManager.Instance.Play2DSoundFx("ingamemenu", "ingame_menu_enter", false, false);

		// A restart is blocked only while an incoming challenge is being played, since restarting
		// would retry the challenge run.
		if(GameManager.Instance.CurrentGameState == GameManager.GameState.Challenge && GameManager.Instance.IncomingChallenge != null)
		{
			this.RestartButton.SetActive(false);
		}
		else
		{
			this.RestartButton.SetActive(true);
		}
	}

	public void RestartButtonPressed()
	{
		this.DisableInputControls();

		this.UIManager.HideAllUIViews(true);

		GameManager.Instance.ReloadCurrentLevel();
	}

	public void SettingsButtonPressed()
	{
		this.DisableInputControls();

		GameManager.Instance.QueueModalDialog("Settings");
		// The modal dialog is queued before the level is paused with a modal view, so the dialog
		// is waiting when the paused state takes effect.
		GameManager.Instance.LevelManager.SetState(LevelManager.State.PausedWithModalView);
	}

	public void MenuButtonPressed()
	{
		// With an incoming challenge pending, leaving counts as a forfeit, so the player must
		// confirm through the MessageBox.
		if(GameManager.Instance.IncomingChallenge != null)
		{
			this.MessageBox.Description = RalviTra.Library.Localization.Localization.Instance.GetLocalizedString("challenge_forfeit");
			// The text and both callbacks are set before the box is shown, so it appears already
			// set up for this question.
			this.MessageBox.BackButtonCallback = new MessageBox.ButtonCallback(this.BackButtonCallback);
			this.MessageBox.OkButtonCallback = new MessageBox.ButtonCallback(this.OkButtonCallback);

			this.UIManager.ShowUIView("MessageBox");
			this.UIManager.HideUIView("ActionButtons", true);
			this.UIManager.HideUIView("StoreInstructions", true);
			this.UIManager.HideUIView("RewindInstructions", true);
			this.UIManager.HideUIView(this.Name, true);
		}
		else
		{
			this.DisableInputControls();

			this.UIManager.HideAllUIViews(true);

			GameManager.Instance.TransitionToMenu("StartMenu");
			// The challenge, ghost and extra-value state is cleared after the transition starts,
			// so the next level starts with no challenge data left over.
			GameManager.Instance.IncomingChallenge = null;
			GameManager.Instance.GhostFile = null;
			GameManager.Instance.OutgoingChallenge = null;
			GameManager.Instance.ExtraChallengeValue = 0f;
			GameManager.Instance.GhostData.Clear();
		}
	}

	private void OkButtonCallback()
	{
		// FailChallenge reads IncomingChallenge's id, so it must run before IncomingChallenge is
		// set to null below.
		NetworkManager.Instance.ChallengeManager.FailChallenge(GameManager.Instance.IncomingChallenge.ChallengeId, null);
		this.DisableInputControls();

		this.UIManager.HideAllUIViews(true);

		GameManager.Instance.TransitionToMenu("StartMenu");
		GameManager.Instance.IncomingChallenge = null;
		GameManager.Instance.GhostFile = null;
		GameManager.Instance.OutgoingChallenge = null;
		GameManager.Instance.ExtraChallengeValue = 0f;
		GameManager.Instance.GhostData.Clear();
	}

	private void BackButtonCallback()
	{
		this.UIManager.ShowUIView(this.Name);

		// While playing, the overlay follows CanRewind: the rewind hint when a rewind is possible,
		// otherwise the store hint. Outside play, the action buttons return.
		if(GameManager.Instance.LevelManager.LevelState == LevelManager.State.Playing)
		{
			if(GameManager.Instance.LevelManager.CanRewind)
			{
				this.UIManager.ShowUIView("RewindInstructions");
			}
			else
			{
				this.UIManager.ShowUIView("StoreInstructions");
			}
		}
		else
		{
			this.UIManager.ShowUIView("ActionButtons");
		}
	}

	public void StoreButtonPressed()
	{
		this.UIManager.ShowUIView("StoreGame");
		this.UIManager.HideUIView("ActionButtons", true);
		this.UIManager.HideUIView("StoreInstructions", true);
		this.UIManager.HideUIView("RewindInstructions", true);
		this.UIManager.HideUIView(this.Name, true);
	}

	public override void Update()
	{
		base.Update();
		// Escape acts only while the menu is fully visible, and it resumes play by setting the
		// level state back to Playing.
		if(this.VisibilityState == UIViewVisibilityState.Visible && Input.GetKeyDown(KeyCode.Escape))
		{
			GameManager.Instance.LevelManager.SetState(LevelManager.State.Playing);
		}
	}
}
