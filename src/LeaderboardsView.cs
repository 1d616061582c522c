using System.Collections.Generic;
using FennoRo.GamePlay;
using FennoRo.Network;
using UnityEngine;

/// <summary>
/// The achievements screen the start menu opens (game state Achievements): the completed count
/// and one row per achievement, built on every show and destroyed on hide.
/// </summary>
public class LeaderboardsView : NGUIView
{
    public GameObject AchievementEntryPrefab;
    public UIGrid AchievementGrid;
    public UIDraggablePanel DraggablePanel;
    public UILabel CompletedLabel;

    private readonly List<GameObject> _entries = new List<GameObject>();

    protected override void Show(UIViewVisibilityState previousVisibilityState)
    {
        base.Show(previousVisibilityState);

        AchievementManager achievementManager = NetworkManager.Instance.AchievementManager;
        CompletedLabel.text = achievementManager.CompletedAchievementCount + "/" + achievementManager.AchievementCount;

        // The list exists only once the achievements have loaded; before that the count is 0.
        if (achievementManager.AchievementCount > 0)
        {
            foreach (IAchievement achievement in achievementManager.Achievements)
            {
                GameObject entry = Instantiate(AchievementEntryPrefab) as GameObject;
                Transform entryTransform = entry.transform;
                entryTransform.parent = AchievementGrid.transform;
                entryTransform.localScale = Vector3.one;
                entry.GetComponent<AchievementEntry>().Achievement = achievement;
                _entries.Add(entry);
            }
        }

        AchievementGrid.Reposition();
        DraggablePanel.ResetPosition();
    }

    protected override void Hide(UIViewVisibilityState previousVisibilityState)
    {
        base.Hide(previousVisibilityState);

        foreach (GameObject entry in _entries)
        {
            Destroy(entry);
        }
        _entries.Clear();
    }

    public override void Update()
    {
        base.Update();

        // The Escape key is also the Android back button.
        if (VisibilityState == UIViewVisibilityState.Visible && Input.GetKeyDown(KeyCode.Escape))
        {
            OnBackButtonClicked();
        }
    }

    /// <summary>
    /// Back to the start menu, whose Show also hides the fade layer.
    /// </summary>
    public void OnBackButtonClicked()
    {
        GameManager.Instance.CurrentGameState = GameManager.GameState.MainMenu;
        UIManager.ShowUIView("StartMenu");
        UIManager.ShowUIView("Statistics");
        UIManager.ShowUIView("Missions");
        UIManager.HideUIView(Name, true);
    }
}
