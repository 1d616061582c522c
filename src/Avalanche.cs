/*
 * Moves this object along a RageSpline from one end to the other while enabled, advancing a
 * world-x progress by Speed per second. FixedUpdate turns that progress into a spline fraction and
 * queues it with up to SplinePositionQueueCount recent fractions. The object is placed at the
 * average of the queue, which smooths its motion, while its rotation follows the spline normal at
 * the current fraction. Enable and Disable switch the death zone, the recording flag and the
 * particles together. Snapshots store position, progress, speed, a copy of the queue and the
 * enabled flag, and during a rewind the sibling Triggers objects are deactivated and FixedUpdate
 * stops.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using FennoRo.GamePlay;

public class Avalanche : MonoBehaviour, IRewindable
{
    public int SplinePositionQueueCount = 50;
    public float Speed = 0.1f;
    public RageSpline Spline;
    public GameObject DeathZone;
    public List<ParticleSystem> ParticleSystems = new List<ParticleSystem>();

    public bool Reverse;

    public bool LoggingEnabled { get; private set; }
    public bool WillRecordContinuously { get; private set; }

    /// <summary>
    /// The setter keeps LoggingEnabled and the DeathZone's active state in step with the flag.
    /// </summary>
    public bool Enabled
    {
        get { return _enabled; }
        private set {
            _enabled = value;
            LoggingEnabled = value; 
            DeathZone.SetActive(value);
        }
    }

    private Queue<float> _splinePositionQueue = new Queue<float>();
    private Transform _transform;

    private Vector3 _originalPosition;
    private bool _enabled;
    private GameCamera _gameCamera;
    private float _startX;
    private float _endX;
    private float _splineStart;
    private readonly List<GameObject> _triggers = new List<GameObject>();
    private float _currentX;
    private bool _isRewinding;

    public void Start()
    {
        WillRecordContinuously = false;
        GameManager.Instance.LevelManager.PlayerDataRecorder.AddToRecorder(this);

        if (Spline == null)
        {
            Debug.LogError("Error in Avalanche: Spline not set in the inspector.", gameObject);
            return;
        }

        if (DeathZone == null)
        {
            Debug.LogError("Error in Avalanche: DeathZone not set in the inspector.", gameObject);
            return;
        }

        _transform = transform;

        // With Reverse set, travel starts at spline fraction 1 and ends at 0.
        _splineStart = Reverse ? 1 : 0;

        // Progress is measured only along world x between the two spline ends.
        _startX = Spline.GetPositionWorldSpace(_splineStart).x;
        _endX = Spline.GetPositionWorldSpace(1- _splineStart).x;
        _currentX = _startX;

        _splinePositionQueue.Enqueue(_splineStart);

        _transform.position = Spline.GetPositionWorldSpace(_splineStart);
        _originalPosition = _transform.position;

        // Collects the children of a sibling named Triggers under this object's parent.
        if (_transform.parent.FindChild("Triggers") != null)
        {
            foreach (Transform trans in _transform.parent.FindChild("Triggers").transform)
            {
                if (trans != null)
                {
                    _triggers.Add(trans.gameObject);
                }
            }
        }

        _gameCamera = GameManager.Instance.LevelManager.GameCamera;
        if(_gameCamera == null)
        {
            Debug.LogError("Error in Avalanche: Script GameCamera not found on main camera.", gameObject);
        }
    }

    public void FixedUpdate()
    {
        if (_isRewinding) return;

        if(!Enabled)
        {
            return;
        }
        // calculate position
        while (_splinePositionQueue.Count() >= SplinePositionQueueCount)
        {
            _splinePositionQueue.Dequeue();
        }

        // Inside FixedUpdate, Unity's Time.deltaTime returns the fixed timestep.
        _currentX += Speed*Time.deltaTime;
        
        // With startX 0, endX 100 and currentX 25, the fraction is 0.25.
        float csp = (_currentX - _startX) / (_endX - _startX);

        // Caps the progress at the far end, then maps it to a spline fraction in the order given
        // by Reverse.
        if (csp > 1)
        {
            csp = 1;
        }
        // For the same 0.25, the result is 1 - 0.25 = 0.75 with Reverse and 0.25 without.
        csp = Mathf.Abs(_splineStart - csp);

        _splinePositionQueue.Enqueue(csp);

        // Averaging the queue makes the position lag: [0.2, 0.3] places the object at 0.25. After
        // Reset the queue starts again from a single value.
        Vector3 position = Spline.GetPositionWorldSpace(_splinePositionQueue.Average());
        _transform.position = position;

        Vector3 normal = Spline.GetNormal(csp);
        // The tangent is perpendicular to the normal in the XY plane, so the object faces along
        // the path with the normal as its up.
        Vector3 tangent = Vector3.Cross(normal, Vector3.back);
        
        _transform.rotation = Quaternion.LookRotation(tangent, normal);

        // camera shake
        _gameCamera.AddShake(0.1f, 0.5f);
    }

    public void Enable()
    {
        // The snapshot is taken before Enabled changes, so it records the disabled state.
        GameManager.Instance.LevelManager.PlayerDataRecorder.TakeSnapshot(this);

        Enabled = true;

        foreach (ParticleSystem p in ParticleSystems)
        {
            p.Play(true);
        }
    }

    public void Disable()
    {
        Enabled = false;

        foreach (ParticleSystem p in ParticleSystems)
        {
            p.Stop(true);
        }
    }

    public void Reset()
    {
        Disable();
        _transform.position = _originalPosition;
        _currentX = _startX;
        // Clearing the queue restarts the smoothing, and the triggers are all reactivated.
        _splinePositionQueue.Clear();

        foreach (GameObject o in _triggers)
        {
            o.gameObject.SetActive(true);
        }
    }

    public ObjectSnapshot TakeSnapshot()
    {
        // _currentX and Speed are stored in AngularVelocities; Extra[0] holds the queue copy and
        // Extra[1] the flag, the same indices SetSnapshot reads.
        ObjectSnapshot os = new ObjectSnapshot(2);
        os.Transform = _transform;
        os.AngularVelocities = new List<float>() {_currentX, Speed};

        // A copy, so later FixedUpdate enqueues and dequeues leave the stored queue unchanged.
        os.Extra.Add(new Queue<float>(_splinePositionQueue));

        os.Extra.Add(Enabled);

        return os;
    }

    public void SetSnapshot(ObjectSnapshot snapshot)
    {
        try
        {
            Vector3 pos;
            // The position is applied only when the snapshot reports one.
            if (snapshot.Get3DPosition(out pos))
            {
                _transform.position = pos;
            }

            _currentX = snapshot.AngularVelocities[0];

            Speed = snapshot.AngularVelocities[1];


            // Restores a copy of the stored queue, so later dequeues leave the snapshot as it was.
            _splinePositionQueue = new Queue<float>((Queue<float>)snapshot.Extra[0]);

            // Enable also records a new snapshot with the recorder and restarts the particles.
            if ((bool)snapshot.Extra[1])
            {
                Enable();
            }
            else
            {
                Disable();
            }
        }
        catch (System.Exception)
        {
            // Fields assigned before the exception keep their restored values.
            Debug.LogError("Error in Avalanche: cannot cast one of the extra variables to destination type in SetSnapshot.", gameObject);
        }
    }
    public void RewindStarted()
    {
        // Deactivated for the rewind; RewindEnded reactivates every one of them.
        foreach (GameObject o in _triggers)
        {
            o.gameObject.SetActive(false);
        }

        _isRewinding = true;
    }

    public void RewindEnded()
    {
        foreach (GameObject o in _triggers)
        {
            o.gameObject.SetActive(true);
        }

        _isRewinding = false;
    }
}
