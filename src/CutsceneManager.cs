/*
 * Drives one cutscene through the states Initializing, Ready, Playing and Finished, raising an
 * event on each real change. Awake stops the animation, registers this manager with the game
 * manager, loads the cutscene audio set and attaches the cutscene UI. The first Update moves the
 * state to Ready. SetState(Playing) then starts the animation and the chapter music. Once the
 * animation stops, Update calls SetState(Finished), which unloads the audio and leaves the scene.
 */
using System;
using UnityEngine;
using FennoRo.GamePlay;
using RalviTra.Library.Audio;

public class CutsceneStateChangedEventArgs : EventArgs
{
    public CutsceneStateChangedEventArgs(CutsceneManager.State oldState, CutsceneManager.State newState)
    {
        OldState = oldState;
        NewState = newState;
    }

    public CutsceneManager.State OldState { get; private set; }
    public CutsceneManager.State NewState { get; private set; }
}

public class CutsceneManager : MonoBehaviour 
{
    public enum State
    {
        Initializing,
        Ready,
        Playing,
        Finished
    }

	public Animation Animation;
    public TextAsset AudioData;
	
	private State _cutsceneState;

    public event CutsceneStateChangedEventHandler CutsceneStateChangedEvent;
    public delegate void CutsceneStateChangedEventHandler(CutsceneManager cutsceneManager, CutsceneStateChangedEventArgs eventArgs);

	public State CutsceneState
    {
        get
        {
            return _cutsceneState; 
        }
        private set
        {
            // Same-value assignments are ignored, so listeners hear only real transitions.
            // Initializing is the enum's default, so the assignment in Awake raises no event.
            if (CutsceneState == value) 
            {
                return;
            }

            State oldState = CutsceneState;
            _cutsceneState = value;

            OnCutsceneStateChangedEvent(new CutsceneStateChangedEventArgs(oldState, value));
        }
    }

    private void OnCutsceneStateChangedEvent(CutsceneStateChangedEventArgs eventArgs)
    {
        // A local copy keeps the delegate from turning null between the check and the call.
        CutsceneStateChangedEventHandler handler = CutsceneStateChangedEvent;
        if (handler != null) 
        {
            handler(this, eventArgs);
        }
    }

    public void OnDestroy()
    {
        // Drops all subscribers so none are called or kept alive after this object is destroyed.
        CutsceneStateChangedEvent = null;
    }
	
	// Use this for initialization
	public void Awake () 
    {
		if (Animation != null)
		{
            Animation.Stop();
		}
        else
        {
            Debug.LogError("Error in CutsceneManager: Field Animation not set in the inspector!");
        }

        GameManager.Instance.CutsceneManager = this;
        CutsceneState = State.Initializing;
        
        AudioManager.Instance.LoadAudioSet("cutscenes", AudioData);

        GameObject cutsceneUI = Instantiate(
            Resources.Load("Prefabs/UI/CutsceneUI")) as GameObject;
        cutsceneUI.transform.parent = transform;
	}
	
	// Update is called once per frame
	public void Update () 
    {
        if (CutsceneState == State.Initializing)
	    {
	        CutsceneState = State.Ready;
	    }

	    // Ends the cutscene through SetState, so the audio cleanup and scene transition run.
	    if(!Animation.isPlaying && CutsceneState == State.Playing)
	    {
            SetState(State.Finished);
	    }
	}
	
	/// <summary>
	/// Returns false for any other request, for example Playing while still Initializing.
	/// </summary>
	public bool SetState(State newState)
	{
        if (CutsceneState == State.Ready && newState == State.Playing)
		{
			CutsceneState = newState;

            Animation.Play();
            int currentChapter = GameManager.Instance.CurrentChapter;
            // The D2 format pads the chapter, so chapter 4 gives "cutscene04".
            AudioManager.Instance.Play2DMusic("cutscene", string.Format("cutscene{0:D2}", currentChapter), false, null);

			return true;
		}

        // Finished is accepted from any other state, including Ready.
        if (CutsceneState != State.Finished && newState == State.Finished)
		{
		    AudioManager.Instance.StopGroup("cutscene");
            AudioManager.Instance.UnLoadAudioSet("cutscenes");

			CutsceneState = newState;

            // Chapter 3 returns to the start menu; any other chapter loads that chapter's level.
            if (GameManager.Instance.CurrentChapter == 3)
		    {
                GameManager.Instance.TransitionToMenu("StartMenu");
		    }
            else
            {
                GameManager.Instance.TransitionToLevel(GameManager.Instance.CurrentChapter, 1, true);
            }

			return true;
		}

		return false;
	}
}
