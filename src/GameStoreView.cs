/*
 * In-game store overlay that blocks the player's rewind input while open, lets two tabs switch a
 * list between rewind and coin items, and reports the visit as a timed analytics event. Show
 * disables rewind input, selects the Rewinds category, highlights its tab and starts the event.
 * Hide undoes these steps only when OnBackButtonClicked set the back flag, whether from the button
 * or from Escape. It then ends the event, clears the purchase flags and either resumes the level
 * or routes it, depending on the level state. The two tab colors captured in Start also record
 * which tab is active, so each tab handler compares a tab's defaultColor to the active color to
 * ignore repeat presses.
 */
using System.Collections.Generic;
using System.Globalization;
using RalviTra.Library;
using RalviTra.Library.Utilities;
using UnityEngine;
using FennoRo.GamePlay;
using GamePlay = FennoRo.GamePlay;

public class GameStoreView : NGUIView
{
    public UIButton CoinsTab;
    public UILabel CoinLabel;
    public StoreListView StoreListView;
    public UIButton RewindsTab;

    /// <summary>
    /// Taken from the tabs' initial defaultColor in Start. Swapping them between the tabs both
    /// highlights the active tab and marks which one it is.
    /// </summary>
    private Color _inactiveColor;
    private Color _activeColor;
    /// <summary>
    /// Set only by OnBackButtonClicked. Hide reads it to tell a back exit from other hides and then
    /// resets it, and Show also clears it.
    /// </summary>
    private bool _backClicked = false;
    #region MonoBehaviour methods

    public override void Awake()
    {
        base.Awake();

        if (CoinsTab == null)
        {
            Debug.LogError("Error in GameStoreView: CoinsTab not set in the inspector.", gameObject);
        }

        if (StoreListView == null)
        {
            Debug.LogError("Error in GameStoreView: StoreListView not set in the inspector.", gameObject);
        }

        if (RewindsTab == null)
        {
            Debug.LogError("Error in GameStoreView: RewindsTab not set in the inspector.", gameObject);
        }

        if (CoinLabel == null)
        {
            Debug.LogError("Error in GameStoreView: CoinLabel not set in the inspector.", gameObject);
        }
    }

    public override void Start()
    {
        base.Start();

        // Assumes the scene starts with CoinsTab styled as active and RewindsTab as inactive. If
        // both colors were equal, each tab handler's early return would always fire and the tabs
        // would never switch.
        _activeColor = CoinsTab.defaultColor;
        _inactiveColor = RewindsTab.defaultColor;
    }

    public override void Update()
    {
        base.Update();

        // Runs before the visibility check, so the coin label keeps updating while the view is
        // hidden or animating.
        CoinLabel.text = GameManager.Instance.Inventory.AvailableCoins.ToString(CultureInfo.InvariantCulture);

        if (VisibilityState != UIViewVisibilityState.Visible)
        {
            return;
        }

        // Escape counts as back only while the view is fully Visible, not during its appear or
        // disappear transitions.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnBackButtonClicked();
        }
    }

    protected override void Show(UIViewVisibilityState previousVisibilityState)
    {
        base.Show(previousVisibilityState);

        // Rewind input is turned back on only in Hide's back path, so a hide without the back flag
        // leaves it disabled.
        GameManager.Instance.LevelManager.YetiPlayer.YetiInput.RewindInput.Enabled = false;

        ShowItems(GamePlay.ItemManager.StoreCategory.Rewinds);

        // Rewinds opens first, so its tab takes the active color, matching the category passed to
        // ShowItems just above.
        CoinsTab.defaultColor = _inactiveColor;
        RewindsTab.defaultColor = _activeColor;
        CoinsTab.UpdateColor(true, true);
        RewindsTab.UpdateColor(true, true);

        // Starts the timed event with a snapshot of rank, furthest completed level and currency
        // counts. Hide ends it only on a back exit.
        Analytics.StartTimedEvent("InGame_Store", new Dictionary<string, object>
        {
            {"rank",GamePlay.RankManager.CurrentRank},
            {"furtest_level",GameManager.Instance.Statistics.GetLevelNameOfFurtestCompletedLevel()},
            {"coins",GameManager.Instance.Inventory.AvailableCoins},
            {"rewinds", GameManager.Instance.Inventory.AvailableRewinds},
            {"gold_rewinds",GameManager.Instance.Inventory.TotalGoldRewinds}
        });
        _backClicked = false;
    }

    protected override void Hide(UIViewVisibilityState previousVisibilityState)
    {
        base.Hide(previousVisibilityState);

        // Any hide not started by OnBackButtonClicked stops here and leaves rewind input, the
        // analytics event and the purchase flags as they are.
        if (!_backClicked)
        {
            return;
        }
        _backClicked = false;

        GameManager.Instance.LevelManager.YetiPlayer.YetiInput.RewindInput.Enabled = true;

        Analytics.EndTimedEvent("InGame_Store", new Dictionary<string, object>
        {
            { "made_purchase",GameManager.Instance.HasBoughtItem},
            { "made_iap",GameManager.Instance.HasBoughtIAP}
        });

        // The flags are cleared after they are reported, so the next store visit starts from
        // false.
        GameManager.Instance.HasBoughtItem = false;
        GameManager.Instance.HasBoughtIAP = false;

        // The level routing below runs only when the view was Disappearing before this hide.
        if (previousVisibilityState != UIViewVisibilityState.Disappearing)
        {
            return;
        }

        // A paused level resumes play. A playing level instead gets the in-game menu, plus rewind
        // instructions when a rewind is possible or store instructions otherwise.
        if (GameManager.Instance.LevelManager.LevelState == LevelManager.State.Paused)
        {
            GameManager.Instance.LevelManager.SetState(LevelManager.State.Playing);
        }
        else if (GameManager.Instance.LevelManager.LevelState == LevelManager.State.Playing)
        {
            UIManager.ShowUIView("InGameMenu");

            if (GameManager.Instance.LevelManager.CanRewind)
            {
                UIManager.ShowUIView("RewindInstructions");

                // The time scale is set back to 1 only if the level is still not Paused after the
                // instructions view was shown.
                if (GameManager.Instance.LevelManager.LevelState != LevelManager.State.Paused)
                {
                    Time.timeScale = 1.0f;
                }
            }
            else
            {
                UIManager.ShowUIView("StoreInstructions");
            }
        }
    }
    #endregion



    public void OnBackButtonClicked()
    {
        // Hide Store UIView
        _backClicked = true;
        // The flag is set before the hide request so that Hide can read it.
        UIManager.HideUIView(Name);
    }

    public void CoinsPressed()
    {
        // Pressing the tab that is already active returns early, so the list is not reset to the
        // same category.
        if (CoinsTab.defaultColor == _activeColor)
        {
            return;
        }

        ShowItems(GamePlay.ItemManager.StoreCategory.Coins);

        CoinsTab.defaultColor = _activeColor;
        RewindsTab.defaultColor = _inactiveColor;
        CoinsTab.UpdateColor(true, true);
        RewindsTab.UpdateColor(true, true);
    }

    public void RewindsPressed()
    {
        if (RewindsTab.defaultColor == _activeColor)
        {
            return;
        }

        ShowItems(GamePlay.ItemManager.StoreCategory.Rewinds);

        CoinsTab.defaultColor = _inactiveColor;
        RewindsTab.defaultColor = _activeColor;
        CoinsTab.UpdateColor(true, true);
        RewindsTab.UpdateColor(true, true);
    }

    private void ShowItems(GamePlay.ItemManager.StoreCategory category)
    {
        StoreListView.ActiveCategory = category;
    }

}
