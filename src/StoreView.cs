/*
 * The main store menu, which shows a category list and opens a separate list view for the chosen
 * category. ShowItems plays the out animation, marks the list as open, sets the list's category
 * and shows it. Back, from the button or from Escape, either closes the open list and replays the
 * category animation, or closes the store and shows the exit views. When a stats view is attached,
 * leaving the store also restores the main menu. While shown, the view listens for IAP state
 * changes to enable the restore button and for restore results to show a success popup. These
 * handlers are added in Show and removed in Hide and OnDestroy.
 */
using System.Collections.Generic;
using RalviTra.Library;
using UnityEngine;
using GamePlay = FennoRo.GamePlay;

public class StoreView : NGUIView
{
    public StoreListView ListView;
    public StatisticsView StatsView;
    public UIButton RestoreItemsButton;
    public PopupView PopupView;
    /// <summary>
    /// Names of the views shown, in list order, after the store closes.
    /// </summary>
    public List<string> ViewsToShowOnExit; 

    /// <summary>
    /// True while a category's item list is open; it decides what Back does.
    /// </summary>
    private bool _showingItemList;
    /// <summary>
    /// Seconds the restore confirmation popup stays on screen.
    /// </summary>
    private const float ConfirmationPopupDuration = 1.5f;

    #region MonoBehaviour methods

    public override void Awake()
    {
        base.Awake();

        if (ListView == null)
        {
            Debug.LogError("Error: ListView not found in StoreView.", gameObject);
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        GamePlay.ItemManager.Instance.IAPStateChangedEvent -= IAPStateChanged;
        NativeListener.ItemsRestoredEvent -= IAPRestored;
    }

    protected override void Show(UIViewVisibilityState previousVisibilityState)
    {
        base.Show(previousVisibilityState);

        // The category intro animation is skipped when the store is shown again while an item list
        // is still open.
        if (!_showingItemList)
        {
            PlayAnimation("CategoryList-In");
        }

        // A fresh IAP status is requested only when IAP is not yet available. Changes come back
        // through IAPStateChangedEvent.
        if (!GamePlay.ItemManager.Instance.IsIAPAvailable)
        {
            GamePlay.GameManager.Instance.NativeBridge.UpdateIAPStatus();
        }

        // Show and Hide are expected to alternate, because each Show adds both handlers and each
        // Hide removes one of each.
        GamePlay.ItemManager.Instance.IAPStateChangedEvent += IAPStateChanged;
        RestoreItemsButton.isEnabled = GamePlay.ItemManager.Instance.IsIAPAvailable;

        NativeListener.ItemsRestoredEvent += IAPRestored;

        if (this.StatsView == null)
        {
            return;
        }

        // The stats panel moves down and the menu camera switches to the store only when coming
        // from Hidden.
        if (previousVisibilityState == UIViewVisibilityState.Hidden)
        {
            this.StatsView.PlayAnimation("MenuStatistics-Down");
            GamePlay.GameManager.Instance.MainMenuCamera.Store(false);
        }
    }

    protected override void Hide(UIViewVisibilityState previousVisibilityState)
    {
        base.Hide(previousVisibilityState);

        GamePlay.ItemManager.Instance.IAPStateChangedEvent -= IAPStateChanged;

        NativeListener.ItemsRestoredEvent -= IAPRestored;
    }

    private void IAPStateChanged(GamePlay.ItemManager sender, GamePlay.IAPStateChangedEventArgs eventArgs)
    {
        RestoreItemsButton.isEnabled = sender.IsIAPAvailable;
    }

    private void IAPRestored(ItemsRestoredArgs eventArgs)
    {
        // A failed restore shows no popup.
        if (!eventArgs.Success)
        {
            return;
        }

        string popupMessage = RalviTra.Library.Localization.Localization.Instance.GetLocalizedString("popup_iap_restored");
        PopupView.ShowMessage(popupMessage, PopupView.PopupIcon.Success, ConfirmationPopupDuration);
    }

    public override void Update()
    {
        base.Update();

        if (VisibilityState != UIViewVisibilityState.Visible)
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnBackButtonClicked();
        }
    }
    #endregion

    public void OnBackButtonClicked()
    {
        // The first Back from an open list closes only the list; the next Back leaves the store.
        if (_showingItemList)
        {
            UIManager.HideUIView(ListView.Name);
            _showingItemList = false;
            PlayAnimation("CategoryList-In");
        }
        else
        {
            UIManager.HideUIView(Name);

            foreach (var view in ViewsToShowOnExit)
            {
                UIManager.ShowUIView(view);
            }

            // Without a stats view the exit ends after ViewsToShowOnExit. With one, the game
            // state, camera, stats animation and start views also return to the main menu.
            if (this.StatsView == null)
            {
                return;
            }
            GamePlay.GameManager.Instance.CurrentGameState = GamePlay.GameManager.GameState.MainMenu;
            GamePlay.GameManager.Instance.MainMenuCamera.Store(true);
            this.StatsView.PlayAnimation("MenuStatistics-Up");

            UIManager.ShowUIView("StartMenu");
            UIManager.ShowUIView("Missions");
        }
    }

    public void CoinsPressed()
    {
        ShowItems(GamePlay.ItemManager.StoreCategory.Coins);
    }

    public void RewindsPressed()
    {
        ShowItems(GamePlay.ItemManager.StoreCategory.Rewinds);
    }

    public void UpgradesPressed()
    {
        ShowItems(GamePlay.ItemManager.StoreCategory.Upgrades);
    }

    public void YetiPressed()
    {
        ShowItems(GamePlay.ItemManager.StoreCategory.Yeti);
    }

    private void ShowItems(GamePlay.ItemManager.StoreCategory category)
    {
        PlayAnimation("CategoryList-Out");
        _showingItemList = true;
        // The category is assigned before the list view is shown.
        ListView.ActiveCategory = category;
        UIManager.ShowUIView(ListView.Name);
    }

    #region IAP
    public void IAPRestorePressed()
    {
        // This only starts the native restore. The popup comes from IAPRestored when
        // ItemsRestoredEvent reports success while this view is subscribed.
        GamePlay.GameManager.Instance.NativeBridge.RestoreProducts();
    }
    #endregion
}
