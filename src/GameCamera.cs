using System.Collections.Generic;
using UnityEngine;
using FennoRo.GamePlay;

/// <summary>
/// Main Game Camera
/// </summary>
[RequireComponent(typeof(Camera))]
public class GameCamera : MonoBehaviour, IRewindable
{
    public enum InterpolationType
    {
        Linear,
        Exponential,
        InverseExponential
    }

    public enum MovingBehavior
    {
        FollowingPlayer,
        InterpolationCustomOffset,
        LerpTowardsCustomOffset,
        LerpFromCustomOffset,
        InterpolationStationary,
        LerpTowardsFixed,
        LerpFromFixed,
        MoveTowardsEnd,
    }

    /// <summary>
    /// Unused in the shown code.
    /// </summary>
    private const float SpeedDivisor = 20f;
    private const float MinInterpolationSpeed = .35f;

    /// <summary>
    /// Number of recent offsets averaged to smooth the camera; one disables smoothing.
    /// </summary>
    public int OffsetQueueCount;
    public float ZoomMultiplier;
    public float EndLevelOrthographicSize;
    public float EndLevelZoomSpeed;

    public float InverseOffsetSpeed;

    private MovingBehavior _movingBehavior;
    private Transform _transform;
    private Camera _camera;

    /// <summary>
    /// Target we are following.
    /// Sets PreviousPosition in the process. 
    /// </summary>
    public Transform Target
    {
        get { return _target;}
        set
        {
            _target = value;
            // Setting the target also sets the previous position, so it must not be null.
            _previousPosition = Target.position;
        }
    }

    public Vector3 Offset = Vector3.zero;
    /// <summary>
    /// Working offset whose x sign flips with travel direction; the public Offset stays the reset
    /// value.
    /// </summary>
    private Vector3 _offset;

    private Vector3 _currentOffset;

    private float _interpolationAmount;
    private Vector3 _interpolateFrom;
    private Vector3 _interpolateTowards;
    private float _interpolationSpeed;

    // Camera shaking variables
    private bool _isShaking;
    private float _shakeIntensity;
    private float _shakeTime;
    private float _shakeDuration;

    private readonly Queue<Vector3> _cameraOffsetQueue = new Queue<Vector3>();

    private bool _rewinding;
    private RewindEffect _rewindEffect;
    private PostRewindEffect _postRewindEffect;

    // Remember the original orthographic size
    private float _originalOrthographicSize = 4f;
    private float _orthographicSizeLerpFrom;

    private Vector3 _previousPosition;

    #region Mono methods

    /// <summary>
    /// Determine if we need to log the messages.
    /// </summary>
    public bool LoggingEnabled
    {
        get;
        private set;
    }

    /// <summary>
    /// Cache components and attach the audio listener
    /// </summary>
    public void Awake()
    {
        WillRecordContinuously = true;
        _movingBehavior = MovingBehavior.FollowingPlayer;

        _transform = transform;
        _camera = camera;
        _originalOrthographicSize = _camera.orthographicSize;

        // All offset state starts at the inspector Offset so there is no jump on the first frame.
        _interpolateFrom = _interpolateTowards = _currentOffset = _offset = Offset;

        var listeners = FindObjectsOfType(typeof(AudioListener)) as AudioListener[];
        if (listeners == null || listeners.Length == 0)
        {
            return;
        }

        // This way there's only one source for the camera's vertical position 
        Transform listenerTransform = listeners[0].transform;
        // Parenting the listener at zero makes audio follow the camera position.
        listenerTransform.parent = _transform;
        listenerTransform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Get the target from the GameManager at start.
    /// Calculate cameraPosition and setup the variables to interpolate from.
    /// </summary>
    public void Start()
    {
        Target = GameManager.Instance.LevelManager.YetiPlayer.Transform;

        // Register this script at the PlayerDataRecorder so we can save the position, rotation, velocity and angularvelocity.
        // Additional variables are saved by putting them in the extra list of the Objectsnapshot.
        GameManager.Instance.LevelManager.PlayerDataRecorder.AddToRecorder(this);

        _rewindEffect = GetComponent<RewindEffect>();
        if(_rewindEffect == null)
        {
            Debug.LogError("Error in GameCamera: RewindEffect script not added to this GameCamera component.");
        }
        _postRewindEffect = GetComponent<PostRewindEffect>();
        if (_postRewindEffect == null)
        {
            Debug.LogError("Error in GameCamera: PostRewindEffect script not added to this GameCamera component.");
        }

        // Snapped into place at start so the camera does not lerp in from its scene position.
        _transform.position = CalculateCameraPosition();

        LoggingEnabled = true;
    }

    /// <summary>
    /// Calculates the new position, depending on the chosen option.
    /// </summary>
    public void LateUpdate()
    {
        // During rewind the position comes only from SetSnapshot.
        if (_rewinding)
        {
            return;
        }

        // Static mode uses _staticOffset.z as the orthographic size, not a depth; z position is
        // kept.
        if(Static)
        {
            Vector3 pos = new Vector3();
            pos.x = Target.position.x + _staticOffset.x;
            pos.y = Target.position.y + _staticOffset.y;
            pos.z = _transform.position.z;

            _transform.position = pos;
            _camera.orthographicSize = _staticOffset.z;
            return;
        }

        if (_movingBehavior == MovingBehavior.LerpTowardsCustomOffset || _movingBehavior == MovingBehavior.LerpFromCustomOffset)
        {
            _currentOffset = Vector3.Lerp(_interpolateFrom, _interpolateTowards, _interpolationAmount);
            // Amount is not clamped; Vector3.Lerp clamps it to one, so the offset holds at the
            // target.
            _interpolationAmount += Time.deltaTime * _interpolationSpeed;
        }

        Vector3 shake = Vector3.zero;
        if (_isShaking)
        {
            // Shake jitter is added to _currentOffset for this frame only and removed after positioning.
            shake.x = Random.Range(-1f, 1f) * _shakeIntensity;
            shake.y = Random.Range(-1f, 1f) * _shakeIntensity;
            shake.z = Random.Range(-1f, 1f) * _shakeIntensity;
            _currentOffset += shake;

            // A zero duration means the shake lasts until toggled off.
            if (_shakeDuration > 0f)
            {
                _shakeTime += Time.deltaTime;
                if (_shakeTime >= _shakeDuration)
                {
                    _isShaking = false;
                }
            }
        }

        switch (_movingBehavior)
        {
            case MovingBehavior.FollowingPlayer:
            case MovingBehavior.LerpTowardsCustomOffset:
            case MovingBehavior.LerpFromCustomOffset:
                _transform.position = CalculateCameraPosition();
                break;

            case MovingBehavior.LerpFromFixed:
                // The goal is recomputed each frame so the camera lands on the moving follow
                // position.
                _interpolateTowards = CalculateCameraPosition();
                goto case MovingBehavior.LerpTowardsFixed;

            case MovingBehavior.LerpTowardsFixed:
                _transform.position = Vector3.Lerp(_interpolateFrom, _interpolateTowards, _interpolationAmount);
                _interpolationAmount += _interpolationSpeed * Time.deltaTime;
                break;
            case MovingBehavior.InterpolationStationary:
                _transform.position = _interpolateTowards;
                break;
            case MovingBehavior.MoveTowardsEnd:
                _transform.position = Vector3.Lerp(_interpolateFrom, _interpolateTowards, _interpolationAmount);
                _camera.orthographicSize = Mathf.Lerp(_orthographicSizeLerpFrom, EndLevelOrthographicSize, _interpolationAmount);
                _interpolationAmount += _interpolationSpeed * Time.deltaTime;
                break;
        }

        _currentOffset -= shake;

        // Post effect stays on while grayscale is set or time is slowed below normal speed.
        _postRewindEffect.enabled = GameManager.Instance.LevelManager.Grayscale || Time.timeScale < 1f;

        _previousPosition = Target.position;
    }

    /// <summary>
    /// Calculate the new camera position.
    /// </summary>
    /// <returns></returns>
    private Vector3 CalculateCameraPosition()
    {
        Vector3 pos = Target.position;
        
        Vector3 velocity = GameManager.Instance.LevelManager.YetiPlayer.MainRigidbody.velocity;

        // Each frame the x offset moves by InverseOffsetSpeed toward the side the player is moving
        // to; at 10 per second and 60 fps that is about 0.17 per frame.
        if (velocity.x < 0 && _currentOffset.x > -Mathf.Abs(_offset.x))
        {
            _offset.x = -Mathf.Abs(_offset.x);
            _currentOffset.x -= InverseOffsetSpeed*Time.deltaTime;

        }
        else if (velocity.x >= 0 && _currentOffset.x < Mathf.Abs(_offset.x))
        {
            _offset.x = Mathf.Abs(_offset.x);
            _currentOffset.x += InverseOffsetSpeed*Time.deltaTime;
        }

        // Calculate new offset
        Vector3 tempOffset;
        tempOffset.x = _currentOffset.x;
        tempOffset.y = _currentOffset.y;
        // Zoom grows with squared speed: speed 5 gives 25 * ZoomMultiplier.
        tempOffset.z = _currentOffset.z + velocity.sqrMagnitude * ZoomMultiplier;
        _cameraOffsetQueue.Enqueue(tempOffset);

        // Keeps only the last OffsetQueueCount offsets; at zero or below the queue ends empty.
        while (_cameraOffsetQueue.Count > OffsetQueueCount)
        {
            _cameraOffsetQueue.Dequeue();
        }

        // Calculate new camera position
        Vector3 cameraPos = _transform.position;
        Vector3 newOffset = AverageOffset();
        // And set the new position.
        cameraPos.x = pos.x + newOffset.x;
        cameraPos.y = pos.y + newOffset.y;
        // ZoomMultiplier is applied here a second time on top of the averaged z.
        _camera.orthographicSize = _originalOrthographicSize + newOffset.z * ZoomMultiplier + _currentOffset.z;

        return cameraPos;
    }

    // Returns the average of the queued offsets.
    private Vector3 AverageOffset()
    {
        Vector3 averagedOffset = Vector3.zero;

        // Sum all the offsets present in the queue.
        foreach (var offset in _cameraOffsetQueue)
        {
            averagedOffset += offset;
        }

        // An empty queue divides by zero and gives NaN values.
        averagedOffset /= _cameraOffsetQueue.Count;

        return averagedOffset;
    }
    #endregion

    /// <summary>
    /// Interpolate towards a new offset from the current interpolation position with the specified speed.
    /// </summary>
    /// <param name="newOffset">The new offset</param>
    /// <param name="interpolationSpeed">Interpolation speed</param>
    public void SetOffset(Vector3 newOffset, float interpolationSpeed)
    {
        _movingBehavior = MovingBehavior.LerpTowardsCustomOffset;
        _interpolateFrom = _currentOffset;
        // _offset takes the new value so direction flips mirror the new offset.
        _interpolateTowards = _offset = newOffset;
        _interpolationAmount = 0f;

        _interpolationSpeed = interpolationSpeed;
    }

    /// <summary>
    /// Interpolate towards the original offset with the specified speed.
    /// </summary>
    /// <param name="interpolationSpeed">Interpolation speed</param>
    public void ResetOffset(float interpolationSpeed)
    {
        // This behaviour is overwritten at once by SetOffset.
        _movingBehavior = MovingBehavior.LerpFromCustomOffset;
        SetOffset(Offset, interpolationSpeed);
    }

    /// <summary>
    /// Add a camera shake with the specified intensity and duration.
    /// </summary>
    /// <param name="intensity">Camera shake intensity</param>
    /// <param name="duration">Camera shake duration</param>
    public void AddShake(float intensity, float duration)
    {
        _shakeIntensity = intensity;
        _shakeDuration = duration;
        _shakeTime = 0f;
        _isShaking = true;
    }

    /// <summary>
    /// Toggles the camera shake.
    /// </summary>
    public void ToggleCameraShake(float intensity)
    {
        if(_isShaking)
        {
            _isShaking = false;
        }
        else
        {
            // Zero duration makes the shake run until the next toggle.
            AddShake(intensity, 0f);
        }
    }

    /// <summary>
    /// Moves the camera to a certain position and ignore any variables that
    /// control the camera position.
    /// </summary>
    public void OverridePosition(Vector3 position, float interpolationSpeed)
    {
        _movingBehavior = MovingBehavior.LerpTowardsFixed;
        _interpolateFrom = _transform.position;
        _interpolateTowards = position;
        _interpolationAmount = 0f;
        _interpolationSpeed = interpolationSpeed;
    }

    /// <summary>
    /// Stop moving to the specified overridden position.
    /// </summary>
    public void RemoveOveriddenPosition(float interpolationSpeed)
    {
        _movingBehavior = MovingBehavior.LerpFromFixed;
        _interpolateFrom = _transform.position;
        _interpolationAmount = 0f;
        _interpolationSpeed = interpolationSpeed;
    }

    public void MoveTowardsEndPoint(Vector3 endPosition)
    {
        _movingBehavior = MovingBehavior.MoveTowardsEnd;
        _interpolateFrom = _transform.position;
        // Keeps the camera depth so only x and y move.
        endPosition.z = _transform.position.z;
        _interpolateTowards = endPosition;
        _interpolationAmount = 0f;
        _interpolationSpeed = EndLevelZoomSpeed;
        _orthographicSizeLerpFrom = _camera.orthographicSize;
    }

    /// <summary>
    /// Take a snapshot for use with rewinding. This saves the following:
    /// Transform.position and Transform.rotation in a separate class.
    /// The z position of the camera and, for an orthographic camera, its orthographic size
    /// are saved in the angularvelocity list, because it does nothing else.
    /// _offset, _currentOffset, averageOffset, _interpolateFrom, _interpolateTowards,
    /// InterpolationAmount, InterpolationSpeed, _isShaking, ShakeIntensity, _shakeTime,
    /// _shakeDuration and _movingBehavior are saved in the extra field.
    /// </summary>
    /// <returns></returns>
    public ObjectSnapshot TakeSnapshot()
    {
        // Twelve extras; the order must match the indices read in SetSnapshot.
        var snapshot = new ObjectSnapshot(12)
                           {
                               Transform = _transform,
                               AngularVelocities = new List<float>() { _transform.position.z }
                           };

        if (_camera.orthographic)
        {
            // A second entry exists only for orthographic cameras, which SetSnapshot reads at
            // index one.
            snapshot.AngularVelocities.Add(_camera.orthographicSize);
        }

        snapshot.Extra.Add(_offset);
        snapshot.Extra.Add(_currentOffset);
        snapshot.Extra.Add(AverageOffset());
        snapshot.Extra.Add(_interpolateFrom);
        snapshot.Extra.Add(_interpolateTowards);
        snapshot.Extra.Add(_interpolationAmount);
        snapshot.Extra.Add(_interpolationSpeed);
        snapshot.Extra.Add(_isShaking);
        snapshot.Extra.Add(_shakeIntensity);
        snapshot.Extra.Add(_shakeTime);
        snapshot.Extra.Add(_shakeDuration);
        snapshot.Extra.Add(_movingBehavior);

        return snapshot;
    }

    public void SetSnapshot(ObjectSnapshot snapshot)
    {
        try
        {
            // Set the position of the camera the angularvelocity list has been used since the camera rotation is locked.
            Vector3 pos;
            if (snapshot.Get3DPosition(out pos))
            {
                pos.z = snapshot.AngularVelocities[0];
                _transform.position = pos;
            }

            if (_camera.isOrthoGraphic)
            {
                _camera.orthographicSize = snapshot.AngularVelocities[1];
            }

            _offset = (Vector3)snapshot.Extra[0];
            _currentOffset = (Vector3)snapshot.Extra[1];
            // The smoothing queue is restored as one averaged value instead of the full history.
            _cameraOffsetQueue.Clear();
            _cameraOffsetQueue.Enqueue((Vector3)snapshot.Extra[2]);
            _interpolateFrom = (Vector3)snapshot.Extra[3];
            _interpolateTowards = (Vector3)snapshot.Extra[4];
            _interpolationAmount = (float)snapshot.Extra[5];
            _interpolationSpeed = (float)snapshot.Extra[6];
            _isShaking = (bool)snapshot.Extra[7];
            _shakeIntensity = (float)snapshot.Extra[8];
            _shakeTime = (float)snapshot.Extra[9];
            _shakeDuration = (float)snapshot.Extra[10];
            // Read as an int before converting to the enum.
            _movingBehavior = (MovingBehavior)(int) snapshot.Extra[11];
        }
        catch (System.Exception)
        {
            Debug.LogError("Error in GameCamera: cannot cast one of the extra variables to destination type in SetSnapshot.");
        }

    }

    public void RewindStarted()
    {
        _rewinding = true;
        _rewindEffect.enabled = true;
    }

    public void RewindEnded()
    {
        _rewinding = false;
        _rewindEffect.enabled = false;
        _postRewindEffect.enabled = true;
    }

    public void EnableRewindEffect()
    {
        _rewindEffect.enabled = true;
        GameManager.Instance.LevelManager.Grayscale = true;
    }
    public void DisableRewindEffect()
    {
        _rewindEffect.enabled = false;
        // Grayscale stays on in chapter 2, level 8.
        if(GameManager.Instance.CurrentChapter != 2 || GameManager.Instance.CurrentLevel != 8)
        {
            GameManager.Instance.LevelManager.Grayscale = false;
        }
    }



    #region Static Camera Methods and Variables
    private Transform _target;

    private Vector3 _staticOffset;
    public bool Static { get; set; }

    public bool WillRecordContinuously { get; private set; }

    public void SetStatic(Vector3 offset)
    {
        Static = true;
        _staticOffset = offset;
    }

    public void DisableStatic()
    {
        Static = false;
    }
    #endregion
}
