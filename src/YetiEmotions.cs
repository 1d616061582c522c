/*
 * Chooses the yeti's facial expression each frame from its state and briefly overrides it after
 * crashes and landings. Update picks by priority: crash, long air time, high speed, grinding, then
 * default. It stays idle while a timed-emotion coroutine holds _showingTimedEmotion or while the
 * recorder is rewinding. Crash, landing and rewind events cancel the running coroutine before
 * starting their own or clearing the flag.
 */
using UnityEngine;
using System.Collections;
using FennoRo.GamePlay;

[RequireComponent(typeof(YetiPlayer))]
public class YetiEmotions : MonoBehaviour
{
    /// <summary>
    /// These strings must match Emotion names in the appearance manager's list, because names with
    /// no match are ignored there.
    /// </summary>
    private const string Default = "Default";
    private const string Trick = "Trick";
    private const string Speed = "Speed";
    private const string Air = "Air";
    private const string BadLanding = "BadLanding";
    private const string Dead = "Dead";

    public float HighSpeed = 35.0f;
    public float HighAirTime = 3.0f;

    private YetiPlayer _yeti;
    private bool _showingTimedEmotion;

    public void OnDestroy()
    {
        _yeti.CrashEvent -= YetiCrashEvent;
        // LandingEvent is static, so without this removal the handler would stay subscribed after
        // the component is destroyed.
        YetiSnowboard.LandingEvent -= LandingCallback;
        GameManager.Instance.LevelManager.PlayerDataRecorder.RewindStarted -= RewindStarted;        
    }

    public void Start()
    {
        _yeti = GetComponent<YetiPlayer>();
        _yeti.CrashEvent += YetiCrashEvent;
        YetiSnowboard.LandingEvent += LandingCallback;
        GameManager.Instance.LevelManager.PlayerDataRecorder.RewindStarted += RewindStarted;
    }

    public void Update()
    {
        if (GameManager.Instance.LevelManager.PlayerDataRecorder.State == RecordData.RecordState.Rewinding) { return; }
        if (_showingTimedEmotion) { return; }

        if (_yeti.IsCrashing)
        {
            _yeti.AppearanceManager.ActiveEmotion = Dead;
        }
        else if (_yeti.TrickManager.CurrentAirTime > HighAirTime)
        {
            _yeti.AppearanceManager.ActiveEmotion = Air;
        }
        else if (_yeti.MainRigidbody.velocity.sqrMagnitude > HighSpeed * HighSpeed)
        {
            // Reached when squared speed exceeds HighSpeed squared, which avoids a square root. At
            // 35 the threshold is 1225.
            _yeti.AppearanceManager.ActiveEmotion = Speed;
        }
        else if (_yeti.TrickManager.IsGrinding)
        {
            _yeti.AppearanceManager.ActiveEmotion = Trick;
        }
        else
        {
            _yeti.AppearanceManager.ActiveEmotion = Default;
        }
    }

    private void YetiCrashEvent(Yeti yeti, CrashEventArgs crashingFinishedEventArgs)
    {
        StopAllCoroutines();
        StartCoroutine(CrashEffect());
    }

    private IEnumerator CrashEffect()
    {
        // Shows Air for 0.3 seconds and then Dead. Update also keeps showing Dead afterwards while
        // IsCrashing stays true.
        _showingTimedEmotion = true;
        _yeti.AppearanceManager.ActiveEmotion = Air;
        yield return new WaitForSeconds(.3f);
        _yeti.AppearanceManager.ActiveEmotion = Dead;
        _showingTimedEmotion = false;
    }

    private void LandingCallback(YetiSnowboard sender, LandingEventArgs args)
    {
        float score = args.LandingScore;
        // Scores below 2.1 show Trick and scores above 3.5 show BadLanding, each for 0.7 seconds.
        // A score such as 3.0 leaves the choice to Update.
        if (score < 2.1f)
        {
            StopAllCoroutines();
            StartCoroutine(ShowLanding(Trick));
        }
        else if (score > 3.5f)
        {
            StopAllCoroutines();
            StartCoroutine(ShowLanding(BadLanding));
        }
    }

    private IEnumerator ShowLanding(string emotion)
    {
        _showingTimedEmotion = true;
        _yeti.AppearanceManager.ActiveEmotion = emotion; 
        yield return new WaitForSeconds(.7f);       
        _showingTimedEmotion = false;
    }

    private void RewindStarted(RecordData sender, FennoRo.GamePlay.RewindEventArgs args)
    {
        StopAllCoroutines();
        // Clearing the flag lets Update choose emotions again once rewinding ends, since the
        // stopped coroutine can no longer reset it.
        _showingTimedEmotion = false;
    }
    
}
