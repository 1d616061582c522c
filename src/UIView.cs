using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base class for a view in the UI system. Inherit from this class and add to a game object in the scene,
/// then add that game object to a UIManager's UIViews array, and call OpenUIView() on the manager to show it.
/// </summary>
public abstract class UIView : MonoBehaviour
{
    protected delegate void TransitionAnimationFinishedCallback(bool success, params object[] values);

    /// <summary>
    /// The name of the UIView.  This is used when querying by name via things like GetUIView() and GetAllUIViews().
    /// </summary>
    public string Name;

    /// <summary>
    /// If true, the UIManager will restrict input handling in UIViews behind the parent UIView, as long as 
    /// the parent UIView is VisibilityState.Visible and hasn't had animation/sound disabled
    /// </summary>
    public bool IsModal;

    /// <summary>
    /// If true, this UIView will be opened after a small delay using the "undo" history candidate system after the UIManager loads its UIViews.
    /// </summary>
    public bool VisibleAtStart;

    /// <summary>
    /// If true, this UIView will be preserved during state pushes/pops (useful for Hud type views).
    /// </summary>
    public bool AlwaysVisible;

    /// <summary>
    /// If true, this UIView will not attempt to gain input focus when shown.
    /// </summary>
    public bool CanNotStealFocus;

    /// <summary>
    /// Get the list of colliders used by an open UIView. Colliders remain in whatever layer they were placed in during design time.
    /// </summary>
    public abstract List<Collider> BoundsColliders { get; }

    /// <summary>
    /// True if this view handles it's own position.  Should be set to false if all the elements of the view are children of another view and need to be sorted seperately.
    /// </summary>
    public bool IsOrthogonal = true;

    /// <summary>
    /// Reference to the ui manager
    /// </summary>
    protected UIManager UIManager { get; private set; }

    /// <summary>
    /// True if input can be handled by this UIView (includes animation/sound, and is dependent on UIViewVisibilityState.Visible)
    /// </summary>
    public bool InputEnabled { get; private set; }

    private UIViewVisibilityState _visibilityState;

    /// <summary>
    /// The current state of this ui view (internal use only)
    /// </summary>
    protected UIViewVisibilityState VisibilityState
    {
        get
        {
            return _visibilityState;
        }

        private set
        {
            // Read the old state before assigning, since both coroutines pass it on to Show() or
            // Hide().
            UIViewVisibilityState previousVisibilityState = VisibilityState;
            _visibilityState = value;

            if (_visibilityState == UIViewVisibilityState.Hidden)
            {
                // Hiding is deferred to the end of the frame and gets the state that was replaced,
                // so Hide() can tell a direct hide from Visible apart from one that follows a
                // Disappearing animation.
                StartCoroutine(HideAtEndOfFrame(previousVisibilityState));
            }
            else if ((_visibilityState == UIViewVisibilityState.Appearing && HasAppearAnimation())
                || (_visibilityState == UIViewVisibilityState.Visible && !HasAppearAnimation()))
            {
                // start coroutine to trigger show at the end of the frame (must wait for components to initialize etc)
                StartCoroutine(ShowAtEndOfFrame(previousVisibilityState));
            }
        }
    }

    /// <summary>
    /// Returns true if the visibility state is either appearing or disappearing (hiding)
    /// </summary>
    protected bool IsTransitioning
    {
        get
        {
            return VisibilityState == UIViewVisibilityState.Appearing || VisibilityState == UIViewVisibilityState.Disappearing;
        }
    }

    /// <summary>
    /// If true, input (and animation/sound handling) will be allowed even when the UIView is in a transitional state
    /// (i.e. VisibilityState.Appearing or VisibilityState.Disappearing)
    /// </summary>
    public bool AllowInputDuringTransitions = true;

    /// <summary>
    /// Called (by UIManager) after open.  Optionally play animation etc here.  Add animation callback etc to inspector callbacks OnOpenComplete.
    /// </summary>
    /// <param name="previousVisibilityState">The visibility state of the UIView before VisibilityState was set</param>
    protected abstract void Show(UIViewVisibilityState previousVisibilityState);

    /// <summary>
    /// Called (by UIManager) after hide.  Optionally use to destroy objects etc here.
    /// </summary>
    /// <param name="previousVisibilityState">The visibility state of the UIView before VisibilityState was set</param>
    protected abstract void Hide(UIViewVisibilityState previousVisibilityState);

    /// <summary>
    /// If true, a waiting separate animation controller will play on UIView show instead of just calling Show immediately.
    /// </summary>
    /// <returns></returns>
    protected abstract bool HasAppearAnimation();

    /// <summary>
    /// If true, a waiting separate animation controller will play on UIView hide instead of just calling Hide immediately.
    /// </summary>
    /// <returns></returns>
    protected abstract bool HasDisappearAnimation();

    /// <summary>
    /// plays a separate animation before the present type and calls the callback specified on success/failure (optional), 
    /// which leads to Show being called after success. Basically used for arcade star animation etc.
    /// </summary>
    /// <param name="transitionAnimationFinishedCallback"></param>
    protected abstract void PlayAppearAnimation(TransitionAnimationFinishedCallback transitionAnimationFinishedCallback);

    /// <summary>
    /// plays a separate animation before the present type and calls the callback specified on success/failure (optional), 
    /// which leads to Hide being called after success.
    /// </summary>
    /// <param name="transitionAnimationFinishedCallback"></param>
    protected abstract void PlayDisappearAnimation(TransitionAnimationFinishedCallback transitionAnimationFinishedCallback);

    /// <summary>
    /// called by interface objects to attempt to handle a tween event by the parent view.  Should return false if the tween cannot be
    /// handled by the underlying ui view implementation
    /// </summary>
    /// <param name="id"></param>
    /// <param name="forward"></param>
    /// <param name="reset"></param>
    protected abstract bool PlayTweenImpl(string id, bool forward, bool reset);

    /// <summary>
    /// Implementation of input enabling to perform when VisibilityState == UIViewVisibilityState.Visible
    /// </summary>
    protected abstract void EnableInputControls();

    /// <summary>
    /// Implementation of input disabling to perform when input is required to be disabled
    /// </summary>
    protected abstract void DisableInputControls();

    /// <summary>
    /// Implementation of the desired depth sorting for open objects. 
    /// This is only called for UIViews that are orthogonal to the screen.
    /// </summary>
    /// <param name="depth"></param>
    public abstract void UpdateDepth(float depth);

    /// <summary>
    /// mono awake
    /// </summary>
    public virtual void Awake()
    {
        InputEnabled = false;
        
        if (AlwaysVisible)
        {
            // An always-visible view is never modal and always starts visible. This overrides
            // whatever was set in the inspector.
            IsModal = false;
            VisibleAtStart = true;
        }
        else if (IsModal)
        {
            // A modal view never opens at start, even when VisibleAtStart was ticked.
            VisibleAtStart = false;
        }

        // Walk up from this object through its parents and stop at the first UIManager found. The
        // manager therefore has to sit on this object or one of its ancestors.
        for (Transform trans = transform; trans != null && UIManager == null; trans = trans.parent)
        {
            UIManager = trans.GetComponent<UIManager>();
        }

        // gracefully fail if no ui manager exists but issue warning
        if (UIManager == null)
        {
            Debug.LogError("No UI manager found in the scene!");
            // Without a manager, the view never subscribes to focus events, so its input is never
            // switched on.
            return;
        }

        // listen to ui view focus changed events
        UIManager.UIViewReceivedFocusEvent += OnUIViewReceivedFocus;
    }

    /// <summary>
    /// mono start
    /// </summary>
    public virtual void Start()
    {
    }

    /// <summary>
    /// cleanup
    /// </summary>
    public virtual void OnDestroy()
    {
        // Unsubscribe so the manager does not keep calling into a destroyed view. The null check
        // covers views whose Awake found no manager.
        if (UIManager != null)
        {
            UIManager.UIViewReceivedFocusEvent -= OnUIViewReceivedFocus;
            UIManager = null;
        }
        Name = null;
    }

    /// <summary>
    /// mono update
    /// </summary>
    public virtual void Update()
    {
    }

    /// <summary>
    /// Show the ui view
    /// </summary>
    public void Show()
    {
        // start the transition animation if it has one else just call Show()
        if (HasAppearAnimation())
        {
            VisibilityState = UIViewVisibilityState.Appearing;
        }
        else
        {
            VisibilityState = UIViewVisibilityState.Visible;
        }
    }

    /// <summary>
    /// calls Show() at the end of the frame currently being rendered
    /// </summary>
    /// <param name="previousVisibilityState"></param>
    private IEnumerator ShowAtEndOfFrame(UIViewVisibilityState previousVisibilityState)
    {
        yield return new WaitForEndOfFrame();

        // final show call after components intialized with required values etc
        Show(previousVisibilityState);

        // play animation if required.  once animation finished, UIView is set to visible.  This is supposed to be done after components etc set their initial values etc.
        if (HasAppearAnimation())
        {
            // The animation is played only after Show(), so components already hold their initial
            // values when it starts. The callback then moves the view to Visible.
            PlayAppearAnimation(AppearAnimationFinishedCallback);
        }
    }

    /// <summary>
    /// invoked after the open transition has finished. can be used to create button closing views etc
    /// </summary>
    /// <param name="success">true if the animation was successful</param>
    /// <param name="values"></param>
    private void AppearAnimationFinishedCallback(bool success, params object[] values)
    {
        // This runs whether or not the animation succeeded. The success flag is ignored.
        VisibilityState = UIViewVisibilityState.Visible;

        // The flag is set only when focus arrived during a transition that blocks input. Input is
        // restored here once the view is Visible.
        if (_enableInputAfterTransition)
        {
            EnableInput();
        }
    }

    /// <summary>
    /// Hide the ui view
    /// </summary>
    public void Hide(bool playTransition)
    {
        // start the transition animation if it has one else just call Hide()
        if (playTransition && HasDisappearAnimation())
        {
            // play the disappear animation and then set this view to hidden
            PlayDisappearAnimation(DisappearAnimationFinishedCallback);
            // The disappear animation is started before the state becomes Disappearing. A callback
            // that fires at once has set Hidden already, and that state is kept.
            if (VisibilityState != UIViewVisibilityState.Hidden)
            {
                VisibilityState = UIViewVisibilityState.Disappearing;
            }

            // disable input on disappearing views if they do not want to allow input while transitioning
            if (AllowInputDuringTransitions == false)
            {
                // Input is switched off directly rather than through DisableInput, so a pending
                // _enableInputAfterTransition flag stays set. The appear callback reads that flag
                // only after an appear animation ends.
                DisableInputControls();
                InputEnabled = false;
            }
        }
        else
        {
            // no disappear animation or no transition playing so just go hidden
            VisibilityState = UIViewVisibilityState.Hidden;
        }
    }

    /// <summary>
    /// calls Hide() at the end of the frame currently being rendered
    /// </summary>
    private IEnumerator HideAtEndOfFrame(UIViewVisibilityState previousVisibilityState)
    {
        yield return new WaitForEndOfFrame();
        Hide(previousVisibilityState);
    }

    /// <summary>
    /// Fired when disappear animation is finished
    /// </summary>
    private void DisappearAnimationFinishedCallback(bool success, params object[] values)
    {
        VisibilityState = UIViewVisibilityState.Hidden;
    }

    /// <summary>
    /// Play animation on animator or named animation
    /// </summary>
    /// <param name="id">string containing name of item to play</param>
    /// <returns>true if an item with the matching id could be played</returns>
    public bool PlayTween(string id, bool forward = true, bool reset = false)
    {
        // Tweens are refused while the view is appearing, disappearing or hidden. False is
        // returned just as for an unknown id.
        if (VisibilityState != UIViewVisibilityState.Visible)
        {
            return false;
        }

        return PlayTweenImpl(id, forward, reset);
    }

    private bool _enableInputAfterTransition;

    /// <summary>
    /// Calls EnableInputControls()
    /// </summary>
    private void EnableInput()
    {
        // A hidden view never takes input, even when it receives focus.
        if (VisibilityState == UIViewVisibilityState.Hidden)
        {
            return;
        }

        // The controls are switched off again even if they were already off. The request is
        // remembered for the end of the transition.
        if (IsTransitioning && AllowInputDuringTransitions == false)
        {
            DisableInputControls();
            InputEnabled = false;

            // enable input once transition is finished
            _enableInputAfterTransition = true;
        }
        else if (InputEnabled == false)
        {
            EnableInputControls();
            InputEnabled = true;
        }
    }

    /// <summary>
    /// Calls DisableInputControls()
    /// </summary>
    private void DisableInput()
    {
        // The deferred enable is cleared before the early returns. Losing focus cancels it even
        // for a view that is hidden or already without input.
        _enableInputAfterTransition = false;
        // Nothing is done when input is already off or the view is hidden, so DisableInputControls
        // is not called twice.
        if (InputEnabled == false || VisibilityState == UIViewVisibilityState.Hidden)
        {
            return;
        }

        DisableInputControls();
        InputEnabled = false;
    }

    /// <summary>
    /// Determine whether to disable or enable input handling based on event information and view status
    /// </summary>
    private void OnUIViewReceivedFocus(UIManager uiManager, UIViewReceivedFocusEventArgs uiViewReceivedFocusEventArgs)
    {
        // Inactive views ignore focus changes and keep their current input state until the next
        // event.
        if (gameObject.activeInHierarchy == false)
        {
            return;
        }

        // if the event is about this view, enable input on it
        if (uiViewReceivedFocusEventArgs.UIView == this)
        {
            EnableInput();
            return;
        }

        // if the event is about another view, enable input unless that view is modal
        if (uiViewReceivedFocusEventArgs.UIView.IsModal)
        {
            DisableInput();
        }
        else
        {
            EnableInput();
        }
    }
}
