/*
 * Base class for level-end cards. Awake finds the AnimationTrigger and Animation in the card's
 * children and the AnimationTransformReset on the card itself. Subclasses override Awake (calling
 * the base first), UpdateContents to fill in their data and AnimateContentAndFinish to play their
 * content. The default finish waits 0.7 seconds and then sends "CardFinished" through the trigger.
 */
using System.Collections;
using RalviTra.Library.Audio;
using UnityEngine;

public class LevelEndCard : MonoBehaviour
{
    public UILabel TitleLabel;
    public UISprite TitleBackground;

    private AnimationTransformReset _transformResetter;

    /// <summary>
    /// Reads and writes TitleLabel's text directly, so TitleLabel must be assigned.
    /// </summary>
    public string Title
    {
        get
        {
            return TitleLabel.text;
        }

        set
        {
            TitleLabel.text = value;
        }
    }

    protected Color TitleBackgroundColor
    {
        set
        {
            TitleBackground.color = value;
        }
    }

    public AnimationTrigger AnimationTrigger { get; private set; }
    public Animation Animation { get; private set; }

    public virtual void Awake()
    {
        // GetComponentInChildren also searches the card's own object.
        AnimationTrigger = GetComponentInChildren<AnimationTrigger>();
        Animation = GetComponentInChildren<Animation>();

        _transformResetter = GetComponent<AnimationTransformReset>();
    }

    public void PlayInSound()
    {
        AudioManager.Instance.Play2DSoundFx("ingamemenu", "levelend_card_in", false, false);
    }

    /// <summary>
    /// Empty by default; cards that show level data override it.
    /// </summary>
    public virtual void UpdateContents()
    {

    }

    public virtual void AnimateContentAndFinish()
    {
        StartCoroutine(WaitAndFinish());
    }

    public void ResetAnimationTransform()
    {
        // Needs an AnimationTransformReset on the same object, which Awake looks up.
        _transformResetter.ResetTransform(false);
    }

    protected IEnumerator WaitAndFinish()
    {
        yield return new WaitForSeconds(0.7f);

        // A missing trigger is logged and the finish event is never sent.
        if (AnimationTrigger == null)
        {
            Debug.LogError("_animationTrigger not assigned.", gameObject);
            yield break;
        }

        AnimationTrigger.CallAnimationEventHandler("CardFinished");
    }
}
