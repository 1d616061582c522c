/*
 * Sits on a card's touch area and forwards NGUI press, drag and scroll events to the enclosing
 * UIDraggablePanel so the list still scrolls. It also reports press and release to the enclosing
 * ChallengeCard for swipe-to-delete, and both parents are looked up in Start.
 */
using UnityEngine;

public class ChallengeSwipe : MonoBehaviour
{
    private UIDraggablePanel _dragPanel;
    private ChallengeCard _challengeCard;
    private GameObject _gameObject;

    public void Awake()
    {
        _gameObject = this.gameObject;
    }

    public void Start()
    {
        _dragPanel = NGUITools.FindInParents<UIDraggablePanel>(_gameObject);
        _challengeCard = NGUITools.FindInParents<ChallengeCard>(_gameObject);
    }

    public void OnPress(bool pressed)
    {
        if (enabled && NGUITools.GetActive(_gameObject) && _dragPanel != null)
        {
            _dragPanel.Press(pressed);
        }

        // Card notifications are sent even when this component is disabled or no drag panel was
        // found.
        if (pressed)
        {
            _challengeCard.OnSwipeStart();
        }
        else
        {
            _challengeCard.OnSwipeEnd();
        }
    }

    public void OnDrag(Vector2 delta)
    {
        if (enabled && NGUITools.GetActive(_gameObject) && _dragPanel != null)
        {
            _dragPanel.Drag();
        }
    }

    public void OnScroll(float delta)
    {
        if (enabled && NGUITools.GetActive(_gameObject) && _dragPanel != null)
        {
            _dragPanel.Scroll(delta);
        }
    }
}
