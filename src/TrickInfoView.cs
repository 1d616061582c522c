using System.Globalization;
using UnityEngine;
using FennoRo.GamePlay;

/// <summary>
/// Shows the player's running trick sequence: the trick names, localized through the
/// "trick_&lt;name&gt;" keys, and the points the sequence is worth. A landed sequence stays on screen
/// for SequenceLabelTime seconds; a failed one is cleared at once.
/// </summary>
public class TrickInfoView : NGUIView
{
    private const float SequenceLabelTime = 1f;

    public UILabel TricksLabel;
    public UILabel PointsLabel;

    private TrickManager _trickManager;
    private bool _isSequenceShown;
    private float _sequenceLabelTimer;
    private bool _isSequenceLabelVisible;

    public override void Awake()
    {
        base.Awake();

        // The level UI is made once the level is ready, so the player is there already; a level
        // loaded later under the same UI (a free ride restart) comes through LevelLoadedEvent.
        GameManager.Instance.LevelLoadedEvent += LevelLoadedEvent;
        if (GameManager.Instance.LevelManager != null)
        {
            ListenTo(GameManager.Instance.LevelManager.YetiPlayer.TrickManager);
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        GameManager.Instance.LevelLoadedEvent -= LevelLoadedEvent;
        ListenTo(null);
    }

    private void LevelLoadedEvent(GameManager gameManager, LevelLoadedEventArgs eventArgs)
    {
        ListenTo(GameManager.Instance.LevelManager.YetiPlayer.TrickManager);
    }

    private void ListenTo(TrickManager trickManager)
    {
        if (_trickManager == trickManager)
        {
            return;
        }

        if (_trickManager != null)
        {
            _trickManager.TrickSequenceStartedEvent -= TrickSequenceChanged;
            _trickManager.TrickAddedEvent -= TrickSequenceChanged;
            _trickManager.TrickSequenceEndedEvent -= TrickSequenceEnded;
        }

        _trickManager = trickManager;

        if (_trickManager != null)
        {
            _trickManager.TrickSequenceStartedEvent += TrickSequenceChanged;
            _trickManager.TrickAddedEvent += TrickSequenceChanged;
            _trickManager.TrickSequenceEndedEvent += TrickSequenceEnded;
        }
    }

    public override void Update()
    {
        base.Update();

        // The points grow every frame a trick is held, and flips join the sequence without an
        // event, so a running sequence is redrawn each frame.
        if (_isSequenceShown)
        {
            ShowSequence(_trickManager);
        }
        else if (_isSequenceLabelVisible)
        {
            _sequenceLabelTimer += Time.deltaTime;
            if (_sequenceLabelTimer >= SequenceLabelTime)
            {
                ClearSequence();
            }
        }
    }

    private void TrickSequenceChanged(TrickManager trickManager, TrickInfoEventArgs trickInfoEventArgs)
    {
        _isSequenceShown = true;
        ShowSequence(trickManager);
    }

    /// <summary>
    /// Raised before the trick manager resets, so the ended sequence can still be read here.
    /// </summary>
    private void TrickSequenceEnded(TrickManager trickManager, TrickInfoEventArgs trickInfoEventArgs)
    {
        _isSequenceShown = false;

        if (!trickInfoEventArgs.Success)
        {
            ClearSequence();
            return;
        }

        ShowSequence(trickManager);
        _sequenceLabelTimer = 0f;
    }

    private void ShowSequence(TrickManager trickManager)
    {
        // TrickManager.ToString joins the localized trick names, e.g. "Nose grab + 2 x Backflip".
        TricksLabel.text = trickManager.ToString();
        PointsLabel.text = "+" + trickManager.SequenceScore.ToString(CultureInfo.InvariantCulture);
        _isSequenceLabelVisible = true;
    }

    private void ClearSequence()
    {
        TricksLabel.text = string.Empty;
        PointsLabel.text = string.Empty;
        _isSequenceLabelVisible = false;
    }
}
