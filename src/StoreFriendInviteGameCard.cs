/*
 * A store game entry that offers to invite friends rather than selling an item. Assigning item
 * data only redraws fixed localized texts and the "SingleRewind" icon, hides the price, currency
 * and equip markers, and shows only Buy. Buying opens the Friends view when logged into Facebook,
 * or FacebookOptions otherwise. It sets that view's OverrideViews to just "StoreGame" and then
 * hides StoreGame.
 */
using RalviTra.Library.Audio;
using FennoRo.GamePlay;
using FennoRo.Network;
using UnityEngine;

public class StoreFriendInviteGameCard : StoreListItemCard {

	/// <summary>
	/// The assigned value is ignored; only the fixed content is redrawn.
	/// </summary>
	public override ItemData ItemData { set { this.UpdateContent(); } }
	
	protected override void UpdateContent () {
		this.ItemNameLabel.text = RalviTra.Library.Localization.Localization.Instance.GetLocalizedString("store_rewind_invite_title");
		this.ItemDescriptionLabel.text = RalviTra.Library.Localization.Localization.Instance.GetLocalizedString("store_rewind_invite_description");
		this.ItemIcon.spriteName = "SingleRewind";
		this.ItemIcon.MarkAsChanged();
		this.ItemIcon.MakePixelPerfect();
		this.ItemPriceLabel.text = string.Empty;
		this.CoinIcon.gameObject.SetActive(false);
		this.RealCurrencyIcon.gameObject.SetActive(false);
		this.EquippedIndicator.SetActive(false);
		this.BoughtCheckmark.SetActive(false);       
		// Both arguments are ignored by the override below.
		this.UpdateButtons (false, false);
	}

	protected override void UpdateButtons(bool isEquipped, bool isInInventory) {
		this.EquipButton.gameObject.SetActive(false);
		this.UnequipButton.gameObject.SetActive(false);
		this.BuyButton.gameObject.SetActive(true);
	}
		
	public override void OnBuyButtonClicked() {		
        if (YetiFacebook.IsLoggedIn)
        {
            // A missing view or one of another type yields null here, so OverrideViews is skipped
            // while the view is still shown.
            var friendsView = this.ParentView.UIManager.GetUIView("Friends") as FriendsView;
            if (friendsView != null)
            {
                friendsView.OverrideViews = new System.Collections.Generic.List<string>
                {
                    "StoreGame"
                };
            }
            this.ParentView.UIManager.ShowUIView("Friends");
        }
        else
        {
            var facebookView = this.ParentView.UIManager.GetUIView("FacebookOptions") as FacebookOptionsView;
            if (facebookView != null)
            {
                facebookView.OverrideViews = new System.Collections.Generic.List<string>
                {
                    "StoreGame"
                };
            }
            this.ParentView.UIManager.ShowUIView("FacebookOptions");
        }

        // Only StoreGame is hidden, matching the single entry in OverrideViews.
        this.ParentView.UIManager.HideUIView("StoreGame", true);
	}
}
