using UnityEngine;
using FennoRo.GamePlay;

/// <summary>
/// Skip prompt for cutscenes. The first touch shows the hint, and a second touch after releasing
/// skips the cutscene.
/// </summary>
public class SkipPopupView : NGUIView {
    public UILabel TextLabel;
    
    private TweenAlpha _textLabelTween;
    private bool _firstTouch, _firstTouchReleased, _secondTouch;
    
    public override void Awake() {
        if (TextLabel == null) {
            Debug.LogError("Error in SkipPopupView: Field TextLabel not set in the inspector!");
        } else {
            TextLabel.enabled = false;
            _textLabelTween = TextLabel.GetComponent<TweenAlpha>();
            if (_textLabelTween == null) {
                Debug.LogError("Error in SkipPopupView: TextLabel needs a TweenAlpha component!");
            }
        }
    }
    
    public override void Update() {
        // Once the hint's fade tween has stopped, the double tap must start over.
        if (!_textLabelTween.enabled) {
            _firstTouch = _firstTouchReleased = _secondTouch = false;
        }
        
        if (Input.touchCount > 0) {
            if (_firstTouchReleased) {
                _secondTouch = true;
            }
            _firstTouch = true;
        } else if (_firstTouch) {
            _firstTouchReleased = true;
        }
        
        // While the first touch is held, the fade restarts every frame, so the hint stays up until
        // release.
        if (_firstTouch && !_firstTouchReleased) {
            TextLabel.enabled = true;
            _textLabelTween.enabled = true;
            _textLabelTween.Reset();
        }
        
        if (_secondTouch) {
            GameManager.Instance.CutsceneManager.SetState(CutsceneManager.State.Finished);
        }
    }
}
