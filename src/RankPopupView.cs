using RalviTra.Library.Localization;
using UnityEngine;
using FennoRo.GamePlay;

/// <summary>
/// Popup shown on rank-up, with the new rank, the coin reward and two rotating ray sprites.
/// </summary>
public class RankPopupView : NGUIView {
    /// <summary>
    /// Label scales by digit count. Longer rank numbers get a smaller scale so they fit the same
    /// badge.
    /// </summary>
    private const float RankScale1 = 117f;
    private const float RankScale2 = 83f;
    private const float RankScale3 = 55f;
    private const float RankScale4 = 42f;
    private const float RankScale5 = 32f;
    
    public UILabel RewardLabel;
    public Transform GodRay1;
    public Transform GodRay2;
    public UILabel RankLabel;

    public override void Awake() {
        base.Awake();
        
        if (RewardLabel == null) {
            Debug.LogError("Error in RankPopupView: _rewardLabel not set in the inspector.", gameObject);
        }
        
        if (GodRay1 == null) {
            Debug.LogError("Error in RankPopupView: GodRay1 not set in the inspector.", gameObject);
        }
        
        if (GodRay2 == null) {
            Debug.LogError("Error in RankPopupView: GodRay2 not set in the inspector.", gameObject);
        }
        
        if (RankLabel == null) {
            Debug.LogError("Error in RankPopupView: RankLabel not set in the inspector.", gameObject);
        }

        // Subscribes in Awake, not on show, so the label is filled before the popup appears. The
        // handler is removed in OnDestroy.
        RankManager.RankUpEvent += RankUpEvent;
    }

    public override void OnDestroy() {
        base.OnDestroy();
        RankManager.RankUpEvent -= RankUpEvent;
    }
    
    private void RankUpEvent(RankUpArgs eventArgs) {
        RewardLabel.text = eventArgs.RewardCoins.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + Localization.Instance.GetLocalizedString("reward_coins");

        int rank = eventArgs.NewRank;
        RankLabel.text = rank.ToString(System.Globalization.CultureInfo.InvariantCulture);
        
        float rankScale;
        // The scale is chosen from the length of the formatted text. For example, rank 42 has 2
        // digits and gets 83, and 5 or more digits all use 32.
        switch (RankLabel.text.Length) {
            case 1:
                rankScale = RankScale1;
                break;
            case 2:
                rankScale = RankScale2;
                break;
            case 3:
                rankScale = RankScale3;
                break;
            case 4:
                rankScale = RankScale4;
                break;
            default:
                rankScale = RankScale5;
                break;
        }

        RankLabel.transform.localScale = new Vector3(rankScale, rankScale, 1f);
    }
    
    protected override void Hide(UIViewVisibilityState previousVisibilityState) {
        base.Hide(previousVisibilityState);
        
        // Follow-up views open only after a real hide animation, not on other transitions into the
        // hidden state.
        if (previousVisibilityState != UIViewVisibilityState.Disappearing) {
            return;
        }

        if (MissionManager.Instance.CompletedMissions.Count == 0) {
            UIManager.ShowUIView("LevelEnd");
        } else {
            UIManager.ShowUIView("MissionPopup");
        }
    }

    public override void Update() {
        base.Update();
        // The two rays spin in opposite directions at different speeds, 40 and 20 degrees per
        // second.
        GodRay1.Rotate(new Vector3(0f, 0f, -Time.deltaTime * 40f));
        GodRay2.Rotate(new Vector3(0f, 0f, Time.deltaTime * 20f));
    }

    public void Clicked() {
        UIManager.HideUIView(Name, true);
    }
}
