using System.Collections;
using UnityEngine;
using FennoRo.GamePlay;

public class WheelControllerView : NGUIView
{
    public Camera UICamera;
    public Transform MiddleButton;
    public Transform TopButton;

    private Transform _childTransform;
    private UIAnchor _anchor;

    public override void Start()
    {
        base.Start();

        // Only one child, NGUI code
        UIPanel[] panelComps = GetComponentsInChildren<UIPanel>(true); // true includes inactive
        if (panelComps.Length == 0)
        {
            Debug.LogError("Error in WheelControllerView: could not find panel of the wheel.", gameObject);
            return;
        }
        _childTransform = panelComps[0].transform;
        _anchor = _childTransform.parent.GetComponent<UIAnchor>();

        // UICamera check
        if (UICamera == null)
        {
            Debug.LogError("Error in WheelControllerView, UICamera not set in the inspector.", gameObject);
            return;
        }

        // Middle/Top button check
        if (MiddleButton == null)
        {
            Debug.LogError("Error in WheelControllerView, MiddleButton not set in the inspector.", gameObject);
            return;
        }

        if (TopButton == null)
        {
            Debug.LogError("Error in WheelControllerView, TopButton not set in the inspector.", gameObject);
            return;
        }

        // Resize wheel based on user options
        ResizeWheel(GameManager.Instance.Settings.WheelSize);

        // Retroactively docks the wheel to setting, not general NGUI procedure
        SetDockingSide(GameManager.Instance.Settings.HandMode);

        // Enable or disable the wheel based on the user's settings
        if (GameManager.Instance.Settings.InputType != Settings.InputControllers.WheelController)
        {
            // Hidden, not destroyed, so size and docking are still applied in case the input type
            // changes.
            UIManager.HideUIView(Name, false);
        }
        else
        {
            // On desktop players and with the wheel controller, don't render the wheel's background, because it is confusing for mouse movements
            if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.OSXPlayer)
            {
                UISlicedSprite[] spritesComps = GetComponentsInChildren<UISlicedSprite>();
                foreach (UISlicedSprite sprite in spritesComps)
                {
                    // Alpha zero hides the sprites but keeps them active for NGUI.
                    sprite.color = new Color(1, 1, 1, 0);
                }
            }
        }
    }

    /// <summary>
    /// Screen-space centre of the wheel, used with Radius to limit swipes.
    /// </summary>
    public Vector2 ScreenPosition { get { return UICamera.WorldToScreenPoint(_childTransform.position); } }

    public float Radius { get; private set; }

    public void ResizeWheel(float size)
    {
        size = Mathf.Clamp(size, 0, 1);

        // Calculate size, we save some time compared to when using a curve
        float mult = Mathf.Lerp(.5f, 2, size);
        _childTransform.parent.localScale = new Vector3(mult, mult, mult);

        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        // The radius can only be measured once the new scale is rendered, and coroutines need an
        // active object; if inactive, Radius stays stale.
        StartCoroutine(CalculateRadius());
    }

    public void SetDockingSide(Settings.HandType side)
    {
        Vector3 localPosition = _childTransform.localPosition;

        // Right-handed mode anchors bottom-left with a positive x offset; the sign flip keeps the
        // wheel inside the screen on either side.
        if (side == Settings.HandType.RightHand)
        {
            if (localPosition.x < 0)
            {
                localPosition.x *= -1;
            }

            _anchor.side = UIAnchor.Side.BottomLeft;
        }
        else
        {
            if (localPosition.x > 0)
            {
                localPosition.x *= -1;
            }

            _anchor.side = UIAnchor.Side.BottomRight;
        }

        _childTransform.localPosition = localPosition;

        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        StartCoroutine(CalculateRadius());
    }

    // Calculates the radius of the wheel in pixels, so the player can't move a swipe gesture out of the controller
    // Algorithm uses two points in world space locations to calculate the radius
    private IEnumerator CalculateRadius()
    {
        // Waits so NGUI has applied the scale and anchor before the button positions are read.
        yield return new WaitForEndOfFrame();
        Vector2 difference = UICamera.WorldToScreenPoint(MiddleButton.position) - UICamera.WorldToScreenPoint(TopButton.position);
        // Distance from the middle to the top button in pixels, so it follows both scale and
        // screen size.
        Radius = difference.magnitude;
    }
}
