using UnityEngine;
using FennoRo.GamePlay;

/// <summary>
/// Clock shown while rewinding. The hands turn with the player's rewind input.
/// </summary>
public class RewindClockView : NGUIView {
    public Transform MinutesTransform;
    public Transform HoursTransform;
    
    private float _angle;
    private float _startAngle;

    public override void Awake() {
        base.Awake();

        if (MinutesTransform == null) {
            Debug.LogError("Error in RewindClockView: MinutesTransform not set in the inspector.", gameObject);
        }

        if (HoursTransform == null) {
            Debug.LogError("Error in RewindClockView: HoursTransform not set in the inspector.", gameObject);
        }
    }

    protected override void Show(UIViewVisibilityState previousVisibilityState) {
        base.Show(previousVisibilityState);
        // The hands start pointing at the touch or mouse position, measured from the screen
        // centre.
        _startAngle = CalculateStartAngle();
        _angle = 0f;
    }
    
    public override void Update() {
        base.Update();
        if (GameManager.Instance.LevelManager != null && GameManager.Instance.LevelManager.YetiPlayer != null) {
            _angle -= GameManager.Instance.LevelManager.YetiPlayer.YetiInput.RewindInput.CurrentAngle;
            MinutesTransform.localRotation = Quaternion.Euler(0f, 0f, _startAngle + _angle);
            // The hours hand turns one tenth as far as the minutes hand, like a real clock face.
            HoursTransform.localRotation = Quaternion.Euler(0f, 0f, _startAngle + _angle / 10f);
        }
    }
    
    private static float CalculateStartAngle() {
        float x = Input.mousePosition.x - Screen.width / 2f;
        float y = Input.mousePosition.y - Screen.height / 2f;
        // Atan2(x, y), with the arguments swapped, measures the angle from straight up. A point
        // directly above the centre gives 0 degrees.
        return Mathf.Atan2(x, y) * Mathf.Rad2Deg;
    }
}
