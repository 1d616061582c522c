/*
 * Shows a popup for a newly unlocked achievement, but only while a level is being played, and
 * hides it again after a fixed delay. Awake subscribes to the achievement manager's unlock event
 * and OnDestroy unsubscribes. The handler fills both labels, shows and focuses the view, and plays
 * a sound. The Show override then starts a coroutine that hides the view three seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using FennoRo.GamePlay;
using FennoRo.Network;

public class AchievementUnlockedView : NGUIView
{
    private const float DisplayTime = 3f;

    public UILabel NameLabel;
    public UILabel DescriptionLabel;

    public override void Awake()
    {
        base.Awake();

        if (NameLabel == null)
        {
            UnityEngine.Debug.LogError("Error in AchievementView: label for the name not set in the inspector.", gameObject);
        }
        if (DescriptionLabel == null)
        {
            UnityEngine.Debug.LogError("Error in AchievementView: label for the description not set in the inspector.", gameObject);
        }

        NetworkManager.Instance.AchievementManager.AchievementUnlockedEvent += AchievementUnlockedEvent;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        NetworkManager.Instance.AchievementManager.AchievementUnlockedEvent -= AchievementUnlockedEvent;
    }
    
    protected override void Show(UIViewVisibilityState previousVisibilityState)
    {
        base.Show(previousVisibilityState);

        StartCoroutine(ShowTimer());
    }
    public IEnumerator ShowTimer()
    {
        yield return new UnityEngine.WaitForSeconds(DisplayTime);
        UIManager.HideUIView(Name);
    }
   
    private void AchievementUnlockedEvent(AchievementManager manager, AchievementArgs eventArgs)
    {
        // An unlock that arrives outside a level, or while the level is paused or finished, is
        // dropped rather than queued.
        if (GameManager.Instance.LevelManager == null)
        {
            return;
        }
        if (GameManager.Instance.LevelManager.LevelState != LevelManager.State.Playing)
        {
            return;
        }

        NameLabel.text = eventArgs.Achievement.Name;
        // Falls back to the incomplete description only when the completed one is null, so an
        // empty completed description is still shown.
        DescriptionLabel.text = eventArgs.Achievement.CompletedDescription ?? eventArgs.Achievement.IncompleteDescription;

        //show
        UIManager.ShowUIView(this.Name);
        this.UIManager.FocusUIView(this.Name);


        RalviTra.Library.Audio.AudioManager.Instance.Play2DSoundFx("ingamemenu", "achievement_unlocked", false, false);
    }
       
}
