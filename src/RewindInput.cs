/*
 * Turns a two-finger touch gesture into rewind time. Update must be called once per frame. While
 * the level is playing, it either waits for a gesture to start a rewind or follows one finger as
 * it circles the screen centre. Each frame's signed turn in degrees, scaled by RewindSpeed, is
 * added to the player data recorder's rewind timer.
 */
using UnityEngine;


public class RewindInput 
{
    /// <summary>
    /// Converts degrees turned into rewind timer units; a 90° turn adds 1.8.
    /// </summary>
    private const float RewindSpeed = 0.02f;

    private  float        _currentAngle;
    private  int          _trackedFinger      = -1;
    private  Vector2      _centerPoint        = Vector3.zero;
    private  Vector2      _previousPoint      = Vector2.zero;


    public RewindInput()
    {
        Enabled = true;
    }

    public bool IsTracking { get; private set; }

    public float CurrentAngle
    {
        get { return _currentAngle; }
    }

    public bool Enabled { get; set; }

    public void Update()
    {
        if (!Enabled)
        {
            return;
        }

        // Leaving the Playing state cancels tracking, and StopRewind is called on every such
        // frame, even when no rewind was running.
        if (FennoRo.GamePlay.GameManager.Instance.LevelManager.LevelState != LevelManager.State.Playing)
        {
            IsTracking = false;
            FennoRo.GamePlay.GameManager.Instance.LevelManager.PlayerDataRecorder.StopRewind();
            return;
        }

        if (IsTracking)
        {
            CalculateRotation();
        }
        else
        {
            CalculateStart();
        }
    }

    void CalculateStart()
    {
        if (FennoRo.GamePlay.GameManager.Instance.LevelManager.LevelState != LevelManager.State.Playing)
        {
            return;
        }

        if (!FennoRo.GamePlay.GameManager.Instance.LevelManager.CanRewind)
        {
            return;
        }

        if (Input.touchCount != 2)
        {
            return;
        }

        Touch[] finger = Input.touches;

        // A rewind starts only with exactly two touches no farther apart than half the screen
        // width, for example 540 pixels on a screen 1080 wide.
        if (Vector3.Distance(Input.touches[0].position, Input.touches[1].position) > Screen.width / 2f)
        {
            return;
        }

        // Only the first finger is followed after this, and it turns around the screen centre, not
        // the midpoint between the fingers.
        _trackedFinger = finger[0].fingerId;
        _centerPoint = new Vector2(Screen.width / 2f, Screen.height / 2f);
        _previousPoint = finger[0].position;
        FennoRo.GamePlay.GameManager.Instance.LevelManager.PlayerDataRecorder.StartRewind();
        IsTracking = true;
    }

    void CalculateRotation()
    {
        // The rewind ends only when every finger has lifted.
        if (Input.touchCount == 0)
        {
            IsTracking = false;
            FennoRo.GamePlay.GameManager.Instance.LevelManager.PlayerDataRecorder.StopRewind();
            return;
        }

        Touch trackedFinger = new Touch();
        bool haveFound = false;

        foreach (Touch finger in Input.touches)
        {
            if (finger.fingerId != _trackedFinger)
            {
                continue;
            }

            trackedFinger = finger;
            haveFound = true;
            break;
        }

        if (!haveFound)
        {
            // If the tracked finger lifted, the first remaining touch takes over and only its
            // position is stored, so the timer doesn't jump this frame.
            _trackedFinger = Input.touches[0].fingerId;
            _previousPoint = Input.touches[0].position;
            return;
        }

        if (trackedFinger.position == _previousPoint)
        {
            _currentAngle = 0;
            return;
        }

        Vector3 vectorFromCenter = _previousPoint - _centerPoint;
        Vector3 targetVector = trackedFinger.position - _centerPoint;

        // Vector3.Angle gives 0 to 180 degrees with no sign; the z part of the cross product is
        // positive for a counterclockwise turn and sets the sign.
        _currentAngle = Vector3.Angle(vectorFromCenter, targetVector);

        Vector3 cross = Vector3.Cross(vectorFromCenter, targetVector);

        _currentAngle *= (cross.z > 0) ? 1 : -1;

        // For example, a move from (100,0) to (0,100) relative to the centre is +90° and adds 1.8.
        FennoRo.GamePlay.GameManager.Instance.LevelManager.PlayerDataRecorder.AddToRewindTimer(_currentAngle * RewindSpeed);

        _previousPoint = trackedFinger.position;
    }
}
