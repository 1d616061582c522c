using System.Collections.Generic;
using UnityEngine;
using FennoRo.GamePlay;
using FennoRo.Network;

/// <summary>
/// The endless level manager.
/// </summary>
public class FreeRideManager : LevelManager
{
    /// <summary>
    /// Each random piece name is a difficulty prefix followed by a number from 1 to RandomPieces
    /// inclusive, so prefabs numbered 1 to 10 must exist for each prefix.
    /// </summary>
    private const int RandomPieces = 10;

    /// <summary>
    /// Cap to the velocity of the Yeti.
    /// </summary>
    private const float YetiSpeedCap = 30.0f;

    /// <summary>
    /// Starts true because a speed piece is streamed during Awake; each toggle swaps between the
    /// original cap and YetiSpeedCap.
    /// </summary>
    private bool _isOnSpeedPiece = true;

    /// <summary>
    /// The number of pieces that should be in memory at once.
    /// </summary>
    private const int PiecesInMemory = 6;
    /// <summary>
    /// Difficulty is a percentage chance added per random piece: after 10 pieces every easy slot
    /// turns medium, after 20 every medium slot turns hard.
    /// </summary>
    private const int DifficultyIncrease = 10;
    /// <summary>
    /// Holds the live pieces oldest first; EndPositionReached dequeues two per call because two
    /// pieces are added per call.
    /// </summary>
    private readonly Queue<Transform> _levelPieces = new Queue<Transform>(PiecesInMemory);

    /// <summary>
    /// The last position to which a piece was streamed.
    /// </summary>
    private Vector3 _lastEndPosition;

    private float _lastRewindTime = 0;

    /// <summary>
    /// The yeti's original velocity cap.
    /// </summary>
    private float _yetiOriginalCap = 0;

    private int _currentSeed;
    private int _seedChanger;
    /// <summary>
    /// When non-null, every random piece uses this name instead of a seeded pick.
    /// </summary>
    private string _staticMode;

    /// <summary>
    /// The previous position of the Yeti, used for calculating distance travelled.
    /// </summary>
    private Vector3 _previousYetiPosition;

    /// <summary>
    /// The distance travelled.
    /// </summary>
    public float TravelledDistance { get; private set; }

    private float _difficulty;

    private bool _initializing;

    public override void Awake()
    {
        base.Awake();

        // While set, AddPiece builds all colliders at once instead of streaming them, since
        // nothing is loaded yet at startup.
        _initializing = true;

        // fill the queue with null's to avoid special cases for the start.
        for (var i = 0; i < (PiecesInMemory / 3); ++i)
        {
            _levelPieces.Enqueue(null);
        }

        // find the start piece.
        var levelPieces = GameObject.FindGameObjectsWithTag("FreeRide");
        if (levelPieces.Length == 0)
        {
            Debug.LogError("Error in EndlessManager: no start piece found.", gameObject);
            return;
        }

        // A zero seed or changer means none was given, so a random one is picked; a non-zero pair
        // makes the piece sequence repeatable.
        _currentSeed = GameManager.Instance.StartSeed;

        if (_currentSeed == 0)
        {
            _currentSeed = Random.Range(int.MinValue, int.MaxValue);
        }

        _seedChanger = GameManager.Instance.SeedChanger;

        if (_seedChanger == 0)
        {
            _seedChanger = Random.Range(int.MinValue, int.MaxValue);
        }

        // The start piece supplies the first end position that the following pieces are attached
        // to.
        var trigger = levelPieces[0].GetComponentInChildren<FreeRideTrigger>();
        _lastEndPosition = trigger.EndPosition.position;

        var stream = levelPieces[0].GetComponentInChildren<FreeRideCollisionStreaming>();
        stream.CreateAllColliders();
        
        // put the start piece in the queue.
        _levelPieces.Enqueue(levelPieces[0].transform);

        // Random, speed, random is the same two-per-cycle pattern EndPositionReached keeps adding,
        // so the queue stays in step with the dequeues.
        AddRandomPiece();
        AddPiece("FRSpeed");
        AddRandomPiece();

        _yetiOriginalCap = YetiPlayer.MaximumVelocity;
        YetiPlayer.MaximumVelocity = YetiSpeedCap;

        _initializing = false;
    }

    public override void Start()
    {
        base.Start();

        _previousYetiPosition = YetiPlayer.Transform.position;

        LoggingEnabled = true;
    }

    public override void Update()
    {
        base.Update();

        if (Input.GetKeyDown(KeyCode.A))
        {
            AddRandomPiece();
        }

        if (YetiPlayer.IsCrashing)
        {
            return;
        }

        // Skipping during rewind stops the backwards movement from adding to the distance;
        // SetSnapshot restores the distance instead.
        if (PlayerDataRecorder.State == RecordData.RecordState.Rewinding)
        {
            return;
        }
        // update the distance travelled.
        TravelledDistance += Mathf.Abs(
            Vector3.Distance(YetiPlayer.Transform.position, _previousYetiPosition)
        );

        _previousYetiPosition = YetiPlayer.Transform.position;

        // freeride achievements
        CheckFreerideAchievements();
    }

    /// <summary>
    /// Tiers are checked every frame without remembering earlier unlocks, so UnlockAchievement is
    /// called again for each tier already reached.
    /// </summary>
    private void CheckFreerideAchievements()
    {
        if (TravelledDistance >= 5000)
        {
            NetworkManager.Instance.AchievementManager.UnlockAchievement("grp.YSG_Freeride1");
        }

        if (TravelledDistance >= 10000)
        {
            NetworkManager.Instance.AchievementManager.UnlockAchievement("grp.YSG_Freeride2");
        }

        if (TravelledDistance >= 100000)
        {
            NetworkManager.Instance.AchievementManager.UnlockAchievement("grp.YSG_Freeride3");
        }

        if (TravelledDistance >= 1000000)
        {
            NetworkManager.Instance.AchievementManager.UnlockAchievement("grp.YSG_Freeride4");
        }
    }

    /// <summary>
    /// To be called when the end of a piece is reached.
    /// </summary>
    public void EndPositionReached()
    {
        // The two pieces dequeued first are the oldest; the null placeholders added in Awake are
        // dequeued first without destroying anything.
        var piece = _levelPieces.Dequeue();

        if (piece != null)
        {
            Destroy(piece.gameObject);
        }

        piece = _levelPieces.Dequeue();

        if (piece != null)
        {
            Destroy(piece.gameObject);
        }

        // Toggles the speed cap the same way as EndSpeedPositionReached, to keep the flag in step
        // with the piece pattern.
        YetiPlayer.MaximumVelocity = _isOnSpeedPiece ? _yetiOriginalCap : YetiSpeedCap;
        _isOnSpeedPiece = !_isOnSpeedPiece;    

        AddPiece("FRSpeed");
        AddRandomPiece();

        // Rewind data older than just after the previous piece end is dropped, so a rewind cannot
        // reach back into pieces that were destroyed.
        PlayerDataRecorder.RemoveRewindDataFront(_lastRewindTime + 1);
        _lastRewindTime = PlayerDataRecorder.InternalTimer;
    }

    public void EndSpeedPositionReached()
    {
        YetiPlayer.MaximumVelocity = _isOnSpeedPiece ? _yetiOriginalCap : YetiSpeedCap;
        _isOnSpeedPiece = !_isOnSpeedPiece;
    }

    public void EndPositionRewinded()
    {
        YetiPlayer.MaximumVelocity = _isOnSpeedPiece ? _yetiOriginalCap : YetiSpeedCap;
        _isOnSpeedPiece = !_isOnSpeedPiece;
    }

    private void AddRandomPiece()
    {
        var piece = _staticMode;
        // get a random piece name.
        if (_staticMode == null)
        {
            // Re-seeding from _currentSeed before each pick makes the choice depend only on the
            // seed sequence, whatever else used Random in between.
            Random.seed = _currentSeed;
            _currentSeed += _seedChanger;
            var type = Random.Range(0, 100);

            if (_difficulty < 100)
            {
                // With _difficulty 30, a roll from 0 to 29 gives medium and 30 to 99 gives easy;
                // from 200 on every piece is hard.
                piece = type < _difficulty ? "FRMedium" : "FREasy";
               _difficulty += DifficultyIncrease;
            }
            else if (_difficulty < 200)
            {
                piece = type < (_difficulty - 100) ? "FRHard" : "FRMedium";
                _difficulty += DifficultyIncrease;
            }
            else
            {
                piece = "FRHard";
            }

            piece += Random.Range(1, RandomPieces + 1);
        }


        AddPiece(piece);
    }

    private void AddPiece(string piece)
    {
        // add the object the new random piece to the scene.
        var newPiece = Instantiate(Resources.Load("Prefabs/FreeRideMode/" + piece)) as GameObject;

        if (newPiece == null)
        {
            Debug.LogError("Error in EndlessManager: could not create random piece " + piece);
            return;
        }

        var pieceTransform = newPiece.transform;

        // move the new random piece to the end of the previous piece.
        var trigger = newPiece.GetComponentInChildren<FreeRideTrigger>();

        if (trigger == null)
        {
            Debug.LogError("Error in EndlessManager: new random piece does not have triggers in it.");
            Destroy(newPiece);
            return;
        }

        // Moves the piece so its start marker sits on the previous end marker, joining the track
        // without a gap.
        pieceTransform.Translate(_lastEndPosition - trigger.StartPosition.position);

        _lastEndPosition = trigger.EndPosition.position;

        // add the new piece to the queue of level pieces.
        _levelPieces.Enqueue(pieceTransform);

        // set the parent of the level piece.
        pieceTransform.parent = Transform;

        // make sure that the colliders will be created.
        var stream = newPiece.GetComponent<FreeRideCollisionStreaming>();
        if (_initializing)
        {
            stream.CreateAllColliders();
        }
        else
        {
            stream.StartStreaming();
        }
    }

    public override ObjectSnapshot TakeSnapshot()
    {
        var snapshot = base.TakeSnapshot();
        // The distance is stored in the x part of a lerped vector so that rewinding restores it
        // along with the snapshot.
        snapshot.ExtraLerpingValues = new List<Vector3> { new Vector3(TravelledDistance, 0, 0) };

        LoggingEnabled = true;

        return snapshot;
    }

    public override void SetSnapshot(ObjectSnapshot snapshot)
    {
        base.SetSnapshot(snapshot);

        try
        {
            TravelledDistance = snapshot.ExtraLerpingValues[snapshot.ExtraLerpingValues.Count - 1].x;
            // Resets the previous position so the next distance delta starts from where the yeti
            // is now.
            _previousYetiPosition = YetiPlayer.Transform.position;
        }
        catch (System.Exception)
        {
            Debug.LogError("Error in FreeRideManager: could not read extra lerping values from snapshot.", gameObject);
        }
    }
}
