/*
 * Drives the level-select screen, which shows three chapter pages in a panel dragged sideways.
 * Awake checks inspector references, hooks every button under the three chapter containers to
 * LevelButtonClicked, and scales the grid cell width and slide tweens to the screen. Update lights
 * the chapter dot that matches the drag position. A click starts a story cutscene or level, or in
 * Challenge mode writes the chosen level into GameManager's outgoing challenge and hands control
 * to ChallengeLevelSelectView. Mode is read in Show and on each click, so it must be set before
 * the view is shown.
 */
using RalviTra.Library.Audio;
using FennoRo.GamePlay;
using FennoRo.Network;

using UnityEngine;

public class LevelLoadView : NGUIView
{
	public UISprite Chapter1Dot;
	public UISprite Chapter2Dot;
	public UISprite Chapter3Dot;
	public UIPanel DragPanel;
	public UIPanel SlidingPanel;
	public UIGrid ChapterGrid;
	public GameObject Chapter1Container;
	public GameObject Chapter2Container;
	public GameObject Chapter3Container;
	public UIButton BackButton;
    public UIButton UnlockAllButton;
    public Transform GridOffset;

	public ChallengeLevelSelectView ChallengeLevelSelectView;

	public LevelSelectMode Mode;

    /// <summary>
    /// In Challenge mode this shift moves the chapter grid 70 units down through GridOffset.
    /// </summary>
    private readonly Vector3 _challengeModeGridOffset = new Vector3(0, -70, 0);

	/// <summary>
	/// Width divided by height, captured once in Awake and used to stretch the tween x positions.
	/// </summary>
	private float _screenAspectRatio;

	private Transform _dragPanelTranform;

	public enum LevelSelectMode
	{
		Story,
		Challenge
	}

	public override void Awake()
	{
		base.Awake();

		_screenAspectRatio = (float) Screen.width / (float) Screen.height;

		// A missing reference logs and returns at once. Every step after it is then skipped,
		// including the button hooks and grid sizing.
		if (Chapter1Dot == null)
		{
			Debug.LogError("Error in LoadLevelView: Chapter1Dot not set in the inspector.", gameObject);
			return;
		}

		if (Chapter2Dot == null)
		{
			Debug.LogError("Error in LoadLevelView: Chapter2Dot not set in the inspector.", gameObject);
			return;
		}

		if (Chapter3Dot == null)
		{
			Debug.LogError("Error in LoadLevelView: Chapter3Dot not set in the inspector.", gameObject);
			return;
		}

		if (DragPanel == null)
		{
			Debug.LogError("Error in LoadLevelView: DragPanel not set in the inspector.", gameObject);
			return;
		}

		if (Chapter1Container == null)
		{
			Debug.LogError("Error in LoadLevelView: Chapter1Container not set in the inspector.", gameObject);
			return;
		}

		if (Chapter2Container == null)
		{
			Debug.LogError("Error in LoadLevelView: Chapter2Container not set in the inspector.", gameObject);
			return;
		}

		if (Chapter3Container == null)
		{
			Debug.LogError("Error in LoadLevelView: Chapter3Container not set in the inspector.", gameObject);
			return;
		}

		_dragPanelTranform = DragPanel.transform;

		// Passing true includes inactive buttons, so levels on hidden chapter pages are hooked as
		// well.
		UIButton[] levelButtons = Chapter1Container.GetComponentsInChildren<UIButton>(true);
		foreach (UIButton levelButton in levelButtons)
		{
			UIEventListener.Get(levelButton.gameObject).onClick += LevelButtonClicked;
		}

		levelButtons = Chapter2Container.GetComponentsInChildren<UIButton>(true);
		foreach (UIButton levelButton in levelButtons)
		{
			UIEventListener.Get(levelButton.gameObject).onClick += LevelButtonClicked;
		}

		levelButtons = Chapter3Container.GetComponentsInChildren<UIButton>(true);
		foreach (UIButton levelButton in levelButtons)
		{
			UIEventListener.Get(levelButton.gameObject).onClick += LevelButtonClicked;
		}

		// Cell width is the screen width measured in a space 768 units high, so each chapter page
		// fills one screen. For 1024x768 it is 1024, and for 1280x720 it is 1280 / 0.9375, about
		// 1365.3.
		ChapterGrid.cellWidth = Screen.width / (Screen.height / 768f);
		ChapterGrid.Reposition();

		// The x of each slide tween's endpoints is multiplied by the aspect ratio. For example, a
		// from.x of 100 becomes about 177.8 on a 16:9 screen.
		TweenPosition[] tweens = SlidingPanel.GetComponents<TweenPosition>();
		foreach (TweenPosition tween in tweens)
		{
			Vector3 from = tween.from;
			from.x *= _screenAspectRatio;
			tween.from = from;

			Vector3 to = tween.to;
			to.x *= _screenAspectRatio;
			tween.to = to;
		}
	}

	protected override void Show(UIViewVisibilityState previousVisibilityState)
	{
		base.Show(previousVisibilityState);

		// Recomputed on every show so the grid matches the current screen size.
		ChapterGrid.cellWidth = Screen.width / (Screen.height / 768f);
		ChapterGrid.Reposition();

		BackButton.gameObject.SetActive(Mode == LevelSelectMode.Story);

		GridOffset.localPosition = Mode == LevelSelectMode.Challenge ? _challengeModeGridOffset : Vector3.zero;

        // The unlock-all button appears only in development builds.
        UnlockAllButton.gameObject.SetActive(Debug.isDebugBuild);
    }

	public override void Update()
	{
		base.Update();

		// Thresholds on the drag panel's x position. At or below -1536 (two 768-wide pages)
		// chapter 3 is lit, at or below -512 chapter 2 is lit, and otherwise chapter 1. For
		// example, x = -800 lights chapter 2.
		if (_dragPanelTranform.localPosition.x <= -2.0f * 768f)
		{
			Chapter1Dot.alpha = 0.5f;
			Chapter2Dot.alpha = 0.5f;
			Chapter3Dot.alpha = 1f;
		}
		else if (_dragPanelTranform.localPosition.x <= -512f)
		{
			Chapter1Dot.alpha = 0.5f;
			Chapter2Dot.alpha = 1f;
			Chapter3Dot.alpha = 0.5f;
		}
		else
		{
			Chapter1Dot.alpha = 1f;
			Chapter2Dot.alpha = 0.5f;
			Chapter3Dot.alpha = 0.5f;
		}
		
		// Escape acts as the back button only while the view is fully visible.
		if (VisibilityState == UIViewVisibilityState.Visible && Input.GetKey(KeyCode.Escape))
		{
			BackPressed();
		}
	}

	private void LevelButtonClicked(GameObject go)
	{
		AudioManager.Instance.Play2DSoundFx("menu", "button", false, false);

		LevelButton levelButton = go.GetComponent<LevelButton>();
		if (levelButton == null)
		{
			Debug.LogError("LevelButtonClicked called by object without a LevelButton component.", go);
			return;
		}

		// The record is fetched again at click time, so the unlock check uses the current
		// statistics.
		LevelInfo levelInfo = GameManager.Instance.Statistics.GetLevelInfo(string.Format("C{0:D2}L{1:D2}", levelButton.ChapterIndex, levelButton.LevelIndex));

		// A locked level plays a different sound and does nothing else.
		if (!levelInfo.IsUnlocked)
		{
			AudioManager.Instance.Play2DSoundFx("main_menu", "button3", false, true);
			return;
		}

		switch (Mode)
		{
			case LevelSelectMode.Story:
				GameManager.Instance.CurrentGameState = GameManager.GameState.StoryMode;
				// Level 1 of a chapter opens that chapter's cutscene instead of going straight to
				// the level.
				if (levelButton.LevelIndex == 1)
				{
					GameManager.Instance.TransitionToCutscene(levelButton.ChapterIndex);
				}
				else
				{
					GameManager.Instance.TransitionToLevel(levelButton.ChapterIndex, levelButton.LevelIndex, true);
				}
				break;
			case LevelSelectMode.Challenge:
				SetChallengeLevelAndContinue(levelButton.ChapterIndex, levelButton.LevelIndex);
				break;
		}
	}

	private void SetChallengeLevelAndContinue(int chapterIndex, int levelIndex)
	{
		string levelName = string.Format("C{0:D2}L{1:D2}", chapterIndex, levelIndex);

		// Each challenge type stores the selection in its own way. If OutgoingChallenge is not the
		// class its type implies, the method returns without continuing.
		switch (GameManager.Instance.OutgoingChallenge.ChallengeType)
		{
			case ChallengeType.BeatTheScore:
				ScoreChallenge scoreChallenge = GameManager.Instance.OutgoingChallenge as ScoreChallenge;
				if (scoreChallenge == null)
					return;

				scoreChallenge.LevelName = levelName;
				break;
			case ChallengeType.TimeAttack:
				TimeChallenge timeChallenge = GameManager.Instance.OutgoingChallenge as TimeChallenge;
				if (timeChallenge == null)
					return;

				timeChallenge.LevelName = levelName;
				break;
			// A super time attack covers a whole chapter, so only the chapter number is stored.
			case ChallengeType.SuperTimeAttack:
				SuperTimeChallenge superTimeChallenge = GameManager.Instance.OutgoingChallenge as SuperTimeChallenge;
				if (superTimeChallenge == null)
					return;

				superTimeChallenge.Chapter = chapterIndex;
				break;
			case ChallengeType.Yeti:
				YetiChallenge yetiChallenge = GameManager.Instance.OutgoingChallenge as YetiChallenge;
				if (yetiChallenge == null)
					return;

				int chapter = chapterIndex;
				// Picks a random level in the chosen chapter. Random.Range with int bounds
				// excludes the upper bound, so for a chapter of 8 levels it returns 1 to 8.
				int level = Random.Range(1, GameManager.LevelsPerChapter[chapter - 1] + 1);
				yetiChallenge.LevelName = string.Format("C{0:D2}L{1:D2}", chapter, level);
				break;
		}

		ChallengeLevelSelectView.CloseAndContinue();
	}

	public void BackPressed()
	{
		AudioManager.Instance.Play2DSoundFx("menu", "button", false, false);

		// Without a UIManager the sound still plays, but no view changes and the camera does not
		// move.
		if (UIManager == null)
		{
			return;
		}

		UIManager.ShowUIView("StartMenu");
		UIManager.ShowUIView("Statistics");
		UIManager.ShowUIView("Missions");

		UIManager.HideUIView(Name);

		// Plays the camera's level-load animation backwards to return to the main menu framing.
		GameManager.Instance.MainMenuCamera.LoadLevel(true);
	}

    public void OnUnlockAllButtonClicked()
    {
        // Unlocks every level of every chapter as counted by LevelsPerChapter, then saves once
        // after the loops.
        for (int chapter = 1; chapter <= GameManager.LevelsPerChapter.Length; chapter++)
        {
            for (int level = 1; level <= GameManager.LevelsPerChapter[chapter - 1]; level++)
            {
                string identifier = string.Format("C{0:D2}L{1:D2}", chapter, level);
                LevelInfo levelInfo = GameManager.Instance.Statistics.GetLevelInfo(identifier);

                levelInfo.Unlock();

                Debug.Log("Force unlocked " + identifier);
            }
        }

        GameManager.Instance.Statistics.SaveStatistics();

        // Only the lock icons are removed. Stars for newly unlocked levels are added only when a
        // button lays itself out again.
        LevelButton[] levelButtons = GetComponentsInChildren<LevelButton>(true);
        foreach (LevelButton button in levelButtons)
        {
            button.RemoveLockIcon();
        }
    }
}
