using System.Globalization;
using UnityEngine;
using FennoRo.GamePlay;

public class RewindInstructionsView : NGUIView {
    public UILabel NumberLabel;
    public GameObject RewindIcon;
    public GameObject GoldRewindIcon;
    public GameObject Container;

    public override void Awake() {
        base.Awake();

        if (NumberLabel == null) {
            Debug.LogError("Error in RewindInstructionsView: NumberLabel not set in the inspector.", gameObject);
        }

        if (RewindIcon == null) {
            Debug.LogError("Error in RewindInstructionsView: RewindIcon not set in the inspector.", gameObject);
        }

        if (GoldRewindIcon == null) {
            Debug.LogError("Error in RewindInstructionsView: GoldRewindIcon not set in the inspector.", gameObject);
        }

        if (Container == null) {
            Debug.LogError("Error in RewindInstructionsView: Container not set in the inspector.", gameObject);
        }
    }

    protected override void Show(UIViewVisibilityState previousVisibilityState) {
        base.Show(previousVisibilityState);

        // With unlimited rewinds the counter is hidden entirely.
        if (!GameManager.Instance.Inventory.UnlimitedRewinds) {
            Container.SetActive(true);
            // Gold rewinds for the level are used before inventory rewinds, so the gold count is
            // shown first. When both counts are zero, the counter is hidden.
            if (GameManager.Instance.LevelManager.GoldRewindsLeft > 0) {
                NumberLabel.text = GameManager.Instance.LevelManager.GoldRewindsLeft.ToString(CultureInfo.InvariantCulture);
                GoldRewindIcon.SetActive(true);
                RewindIcon.SetActive(false);
            } else if (GameManager.Instance.Inventory.AvailableRewinds > 0) {
                NumberLabel.text = GameManager.Instance.Inventory.AvailableRewinds.ToString(CultureInfo.InvariantCulture);
                GoldRewindIcon.SetActive(false);
                RewindIcon.SetActive(true);
            } else {
                Container.SetActive(false);
            }
        } else {
            Container.SetActive(false);
        }
    }
}
