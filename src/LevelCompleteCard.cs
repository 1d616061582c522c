/*
 * Level-complete card. UpdateContents reads the level's star count, picks a message for it and
 * hides every star sprite. AnimateContentAndFinish then reveals that many stars one at a time, 0.3
 * seconds apart, and sends "CardFinished" through the AnimationTrigger. UpdateContents has to run
 * first, because it stores the count that the animation uses.
 */
using System.Collections;
using System.Collections.Generic;
using RalviTra.Library.Audio;
using UnityEngine;
using FennoRo.GamePlay;
using Localization = RalviTra.Library.Localization.Localization;

public class LevelCompleteCard : LevelEndCard
{
    public UILabel MessageLabel;
    public List<UISprite> StarSprites;

    private int _numStars;

    public override void Awake()
    {
        base.Awake();

        Title = Localization.Instance.GetLocalizedString("card_level_end_title");
    }

    public override void UpdateContents()
    {
        _numStars = GameManager.Instance.LevelManager.Stars;

        // Counts other than 1, 2 or 3 leave the message label unchanged.
        switch (_numStars)
        {
            case 1:
                MessageLabel.text = Localization.Instance.GetLocalizedString("card_level_end_normal");
                break;
            case 2:
                MessageLabel.text = Localization.Instance.GetLocalizedString("card_level_end_good");
                break;
            case 3:
                MessageLabel.text = Localization.Instance.GetLocalizedString("card_level_end_pro");
                break;
        }

        // All stars are hidden here so the animation can reveal them one by one.
        foreach (var star in StarSprites)
        {
            star.gameObject.SetActive(false);
        }
    }

    public override void AnimateContentAndFinish()
    {
        StartCoroutine(AnimateStars(_numStars));
    }

    private IEnumerator AnimateStars(int numStars)
    {
        // StarSprites needs at least numStars entries. Example: with 3 stars the last one appears
        // after about 0.6 seconds, and the finish event follows 0.3 seconds later.
        for (var i = 0; i < numStars; i++)
        {
            StarSprites[i].gameObject.SetActive(true);
            StarSprites[i].gameObject.animation.Play("LevelEndStarIcon-In");
            yield return new WaitForSeconds(0.3f);
        }

        // Without a trigger the card simply ends without logging, unlike the base WaitAndFinish.
        if (AnimationTrigger != null)
        {
            AnimationTrigger.CallAnimationEventHandler("CardFinished");
        }
    }
}
