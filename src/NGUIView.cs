/*
 * Implements a UIView on top of NGUI. Showing and hiding switch the child panels on and off,
 * transitions are driven by tweens and UIAnimations chosen by group number, and input is switched
 * by enabling buttons and colliders. Awake gathers all of these components once into lists that
 * the other methods share. PlayAppearAnimation and PlayDisappearAnimation stop the opposite set
 * and start the matching one. They count finish notifications until every tween and animation of
 * the current phase has reported, then invoke the stored callback once. PlayTweenImpl plays a
 * single tween by its id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class NGUIView : UIView
{
    /// <summary>
    /// Group numbers that select which UITweener and UIAnimation components belong to the appear
    /// and disappear transitions; if both hold the same value, disappearing plays the appear tweens
    /// in reverse.
    /// </summary>
    public int TweenInGroup;
    public int TweenOutGroup;

    /// <summary>
    /// Counts finished transition tweens and animations together; reset to zero each time
    /// PlayTransitionTweens starts a transition.
    /// </summary>
    private int _finishedTransitionTweens;
    /// <summary>
    /// Callback of the transition in progress; cleared after it fires, so it is invoked at most
    /// once per transition.
    /// </summary>
    private TransitionAnimationFinishedCallback _transitionAnimationFinishedCallback;
    private List<UIPanel> _uiPanels = new List<UIPanel>();
    private List<Collider> _uiColliders = new List<Collider>();
    private List<Collider> _boundsColliders = new List<Collider>();
    private List<UITweener> _tweens = new List<UITweener>();
    private Dictionary<string, UIAnimation> _animations = new Dictionary<string, UIAnimation>();
    private List<UIButton> _uiButtons = new List<UIButton>();

    public override List<Collider> BoundsColliders
    {
        get { return _boundsColliders; }
    }

    public override void Awake()
    {
        base.Awake();

        // Get panels
        _uiPanels.AddRange(GetComponentsInChildren<UIPanel>(includeInactive: true));

        // Get bounds colliders
        foreach (var uiPanel in _uiPanels)
        {
            // Colliders on the panel objects themselves are treated as bounds colliders and
            // exposed through BoundsColliders.
            _boundsColliders.AddRange(uiPanel.GetComponents<Collider>());
        }

        // Get tweens
        _tweens = GetComponentsInChildren<UITweener>(includeInactive: true).ToList();

        // Deactivate tweens per default
        // Also apply the 'from' value of every (used) in-tween
        foreach (var tween in _tweens)
        {
            // Every tween starts disabled, so none runs until a transition or PlayTweenImpl starts
            // it. Scale, position and rotation tweens in the appear group also snap their object
            // to the tween's 'from' value, so the first appearance starts from the start pose;
            // other tween types are only disabled.
            tween.enabled = false;
            if (tween.tweenGroup != TweenInGroup)
            {
                continue;
            }
            if (tween is TweenScale)
            {
                tween.transform.localScale = ((TweenScale) tween).from;
            }
            else if (tween is TweenPosition)
            {
                tween.transform.localPosition = ((TweenPosition) tween).from;
            }
            else if (tween is TweenRotation)
            {
                tween.transform.localRotation = Quaternion.Euler(((TweenRotation) tween).from);
            }
        }

        // Without includeInactive, only animations on active objects are found. Dictionary.Add
        // throws if two animations share a Name.
        UIAnimation[] anims = GetComponentsInChildren<UIAnimation>();
        foreach (var anim in anims)
        {
            _animations.Add(anim.Name, anim);
        }

        // Includes colliders on inactive children; the bounds colliders are removed next so that
        // input switching leaves them alone.
        _uiColliders.AddRange(GetComponentsInChildren<Collider>(includeInactive: true));

        // Do not enable/disable bounds colliders
        _boundsColliders.ForEach(boundsCollider => _uiColliders.Remove(boundsCollider));

        // Get NGUI buttons
        _uiButtons.AddRange(GetComponentsInChildren<UIButton>(includeInactive: true).ToList());
    }

    /// <summary>
    /// Nulls every list after clearing it; HasAppearAnimation and HasDisappearAnimation check for
    /// null, so they return false after destruction.
    /// </summary>
    public override void OnDestroy()
    {
        _uiPanels.Clear();
        _uiPanels = null;

        _uiColliders.Clear();
        _uiColliders = null;

        _boundsColliders.Clear();
        _boundsColliders = null;

        _tweens.Clear();
        _tweens = null;

        _animations.Clear();
        _animations = null;

        _uiButtons.Clear();
        _uiButtons = null;

        _transitionAnimationFinishedCallback = null;

        base.OnDestroy();
    }

    /// <summary>
    /// Shows and hides the view by activating or deactivating each panel's GameObject.
    /// </summary>
    protected override void Show(UIViewVisibilityState previousVisibilityState)
    {
        foreach (var uiPanel in _uiPanels)
        {
            uiPanel.gameObject.SetActive(true);
        }
    }

    protected override void Hide(UIViewVisibilityState previousVisibilityState)
    {
        foreach (var uiPanel in _uiPanels)
        {
            uiPanel.gameObject.SetActive(false);
        }
    }

    private List<UITweener> GetAppearTransitionTweens()
    {
        // The filters run again on every call, so a change to a tween's group or to an animation's
        // flag takes effect at the next transition.
        return _tweens.Where(tween => tween.tweenGroup == TweenInGroup).ToList();
    }

    private List<UITweener> GetDisappearTransitionTweens()
    {
        return _tweens.Where(tween => tween.tweenGroup == TweenOutGroup).ToList();
    }

    private List<UIAnimation> GetAppearTransitionAnimations()
    {
        // An animation counts as a transition only when UsedAsViewTransition is set and its Group
        // matches.
        return _animations.Values.Where(anim => anim.UsedAsViewTransition && anim.Group == TweenInGroup).ToList();
    }

    private List<UIAnimation> GetDisappearTransitionAnimations()
    {
        return
            _animations.Values.Where(
                anim => anim.UsedAsViewTransition && anim.Group == TweenOutGroup).ToList();
    }

    protected override bool HasAppearAnimation()
    {
        return (_tweens != null && GetAppearTransitionTweens().Count > 0) ||
               (_animations != null && GetAppearTransitionAnimations().Count > 0);
    }

    protected override bool HasDisappearAnimation()
    {
        return (_tweens != null && GetDisappearTransitionTweens().Count > 0) ||
               (_animations != null && GetDisappearTransitionAnimations().Count > 0);
    }

    protected override void PlayAppearAnimation(TransitionAnimationFinishedCallback transitionAnimationFinishedCallback)
    {
        // Stops the opposite direction first, so a disappear that is still running cannot report
        // into the new appear count.
        StopTransitionTweens(GetDisappearTransitionTweens());
        StopTransitionAnimations(GetDisappearTransitionAnimations());

        // With nothing to play, the callback fires at once with true.
        if (!HasAppearAnimation())
        {
            transitionAnimationFinishedCallback(true);
            return;
        }

        // Animations start before tweens; PlayTransitionTweens then resets the counter and stores
        // the callback that both kinds report into.
        PlayTransitionAnimations(GetAppearTransitionAnimations(), true);
        PlayTransitionTweens(GetAppearTransitionTweens(), true, transitionAnimationFinishedCallback);
    }

    protected override void PlayDisappearAnimation(
        TransitionAnimationFinishedCallback transitionAnimationFinishedCallback)
    {
        // Stops the opposite set first, as PlayAppearAnimation does.
        StopTransitionTweens(GetAppearTransitionTweens());
        StopTransitionAnimations(GetAppearTransitionAnimations());

        if (!HasDisappearAnimation())
        {
            transitionAnimationFinishedCallback(true);
            return;
        }

        PlayTransitionAnimations(GetDisappearTransitionAnimations(), true);
        // forward is false when both groups are the same, so the shared in-tweens run backward to
        // hide the view.
        PlayTransitionTweens(GetDisappearTransitionTweens(), TweenInGroup != TweenOutGroup,
            transitionAnimationFinishedCallback);
    }

    public void StopTransitionAnimations(IEnumerable<UIAnimation> animations)
    {
        foreach (var anim in animations)
        {
            anim.Stop();
        }
    }

    public void PlayAnimation(string animName)
    {
        if (_animations.ContainsKey(animName))
        {
            _animations[animName].Play();
        }
        else
        {
            Debug.LogWarning(string.Format("UIAnimation '{0}' not found in {1}.", animName, name), gameObject);
        }
    }

    public void PlayAnimation(string animName, float delay)
    {
        if (_animations.ContainsKey(animName))
        {
            _animations[animName].Play(delay);
        }
        else
        {
            Debug.LogWarning(string.Format("UIAnimation '{0}' not found in {1}.", animName, name), gameObject);
        }
    }

    /// <summary>
    /// With transition true, each animation reports to OnTransitionAnimationFinished, which
    /// unsubscribes itself after one finish.
    /// </summary>
    public void PlayTransitionAnimations(IEnumerable<UIAnimation> animations, bool transition)
    {
        foreach (var anim in animations)
        {
            if (transition)
            {
                anim.OnAnimationFinished += OnTransitionAnimationFinished;
            }
            anim.Play();
        }
    }

    public void StopAnimation(string animName)
    {
        if (_animations.ContainsKey(animName))
        {
            _animations[animName].Stop();
        }
        else
        {
            Debug.LogWarning(string.Format("UIAnimation '{0}' not found in {1}.", animName, name), gameObject);
        }
    }

    private void PlayTransitionTweens(IEnumerable<UITweener> transitionTweens,
        bool forward,
        TransitionAnimationFinishedCallback transitionAnimationFinishedCallback)
    {
        _finishedTransitionTweens = 0;
        _transitionAnimationFinishedCallback = transitionAnimationFinishedCallback;

        // reset is true when the groups differ; with a shared group it is true unless the call
        // reverses a transition in progress. Example with a shared group: hiding while
        // VisibilityState is Appearing gives forward false and state Appearing, so reset is false
        // and Play(false) reverses from the current point instead of restarting.
        bool reset = (TweenInGroup != TweenOutGroup) || (forward && VisibilityState != UIViewVisibilityState.Disappearing
                                                         || (!forward && VisibilityState != UIViewVisibilityState.Appearing));
        foreach (var tween in transitionTweens)
        {
            if (reset)
            {
                tween.ResetAndPlay(forward);
            }
            else
            {
                tween.Play(forward);
            }
            // onFinished is assigned after the tween has been started.
            tween.onFinished = OnTransitionTweenFinished;
        }
    }

    /// <summary>
    /// Disabling halts the tween, and clearing onFinished keeps it from adding to the finish
    /// counter.
    /// </summary>
    private static void StopTransitionTweens(IEnumerable<UITweener> tweens)
    {
        foreach (var tween in tweens)
        {
            tween.enabled = false;
            tween.onFinished = null;
        }
    }

    private void OnTransitionTweenFinished(UITweener tween)
    {
        _finishedTransitionTweens++;
        // Detaching here means a tween reports once per transition.
        tween.onFinished = null;

        CheckIfAllTransitionsFinished();
    }

    private void OnTransitionAnimationFinished(UIAnimation anim)
    {
        _finishedTransitionTweens++;
        anim.OnAnimationFinished -= OnTransitionAnimationFinished;

        CheckIfAllTransitionsFinished();
    }

    /// <summary>
    /// Picks the current phase's sets from VisibilityState and compares the counter with their
    /// combined size. Example: with two disappear tweens and one disappear animation, the callback
    /// fires with true on the third finish and is then cleared.
    /// </summary>
    private void CheckIfAllTransitionsFinished()
    {
        List<UITweener> tweens = VisibilityState == UIViewVisibilityState.Disappearing
            ? GetDisappearTransitionTweens()
            : GetAppearTransitionTweens();

        List<UIAnimation> animations = VisibilityState == UIViewVisibilityState.Disappearing
            ? GetDisappearTransitionAnimations()
            : GetAppearTransitionAnimations();

        if (_finishedTransitionTweens == tweens.Count + animations.Count && _transitionAnimationFinishedCallback != null)
        {
            _transitionAnimationFinishedCallback(true);
            _transitionAnimationFinishedCallback = null;
        }
    }

    /// <summary>
    /// Plays the first tween whose Id matches case-insensitively, using ResetAndPlay when reset is
    /// set and Play otherwise. Returns false for a null or empty id or when no tween matches, and
    /// true once the tween has been started.
    /// </summary>
    protected override bool PlayTweenImpl(string id, bool forward, bool reset)
    {
        if (string.IsNullOrEmpty(id))
        {
            return false;
        }

        Debug.Log("playing tween " + id);
        var tween = _tweens.FirstOrDefault(tw => tw.Id.Equals(id, StringComparison.InvariantCultureIgnoreCase));
        if (tween == null)
        {
            return false;
        }

        if (reset)
        {
            tween.ResetAndPlay(forward);
        }
        else
        {
            tween.Play(forward);
        }

        return true;
    }

    /// <summary>
    /// Buttons and non-bounds colliders are switched together; Awake removed the bounds colliders
    /// from _uiColliders.
    /// </summary>
    protected override void EnableInputControls()
    {
        foreach (var uiButton in _uiButtons)
        {
            uiButton.isEnabled = true;
        }

        foreach (var uiCollider in _uiColliders)
        {
            uiCollider.enabled = true;
        }
    }

    protected override void DisableInputControls()
    {
        foreach (var uiButton in _uiButtons)
        {
            uiButton.isEnabled = false;
        }

        foreach (var uiCollider in _uiColliders)
        {
            uiCollider.enabled = false;
        }
    }

    /// <summary>
    /// Depth changes have no effect on this view.
    /// </summary>
    public override void UpdateDepth(float depth)
    {
        
    }
}
