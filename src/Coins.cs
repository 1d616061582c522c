/*
 * Shows the available coin count from the game inventory in the attached UILabel. It sets the
 * count once in Awake and refreshes it on every coins-updated event until the component is
 * destroyed.
 */
using System.Globalization;
using UnityEngine;
using FennoRo.GamePlay;

[RequireComponent(typeof(UILabel))]
public class Coins : MonoBehaviour {
    private UILabel _label;

    public void Awake() {
        this._label = GetComponent<UILabel>();

        this._label.text = GameManager.Instance.Inventory.AvailableCoins.ToString(CultureInfo.InvariantCulture);

        // Subscribed for the component's lifetime; the handler is removed in OnDestroy.
        GameManager.Instance.Inventory.CoinsUpdatedEvent +=
            new FennoRo.GamePlay.Inventory.CoinsUpdatedHandler(CoinsUpdated);
    }

    private void CoinsUpdated(FennoRo.GamePlay.Inventory inventory, Inventory.CoinsEventArgs eventArgs) {
        this._label.text = inventory.AvailableCoins.ToString(CultureInfo.InvariantCulture);
    }

    public void OnDestroy() {
        // Removing a new delegate for the same method works because delegates compare by target
        // and method. Without this, the inventory would keep calling into a destroyed label.
        GameManager.Instance.Inventory.CoinsUpdatedEvent -=
            new FennoRo.GamePlay.Inventory.CoinsUpdatedHandler(CoinsUpdated);
    }
}
