/*
 * Shows three mission cards and a mission list that can be toggled open and shut. Start fills the
 * cards from MissionManager, at once if missions are already loaded, or else when its load event
 * fires. Toggling the list plays the in or out animation, starts or ends a timed "Missions"
 * analytics event, and raises MissionClickedEvent with the new visibility. _missionListVisible is
 * the shared flag that keeps the animations, analytics and Escape handling in step.
 */
using FennoRo.GamePlay;

using UnityEngine;
using RalviTra.Library.Audio;
using System.Collections.Generic;
using RalviTra.Library.Utilities;

public class MissionsView : NGUIView
{
    public class MissionClickedArgs
    {
        public MissionClickedArgs(bool newVisibility)
        {
            NewVisibility = newVisibility;
        }

        public bool NewVisibility { get; private set; }
    }

    public delegate void MissionClickedDelegate(MissionsView sender, MissionClickedArgs eventArgs);

    public event MissionClickedDelegate MissionClickedEvent;

	public MissionCard MissionCard1;
	public MissionCard MissionCard2;
	public MissionCard MissionCard3;

	private bool _missionListVisible;

    private void OnMissionClicked(MissionClickedArgs eventArgs)
    {
        MissionClickedDelegate handler = MissionClickedEvent;
        if (handler != null) handler(this, eventArgs);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        // Drops all subscribers so that no handler keeps a reference to this destroyed view.
        MissionClickedEvent = null;
    }

    public override void Awake() {
		base.Awake();

		if (MissionCard1 == null)
		{
			Debug.LogError("Error in MissionsView: MissionCard1 not set in the inspector.", gameObject);
		}
		if (MissionCard2 == null)
		{
			Debug.LogError("Error in MissionsView: MissionCard2 not set in the inspector.", gameObject);
		}
		if (MissionCard3 == null)
		{
			Debug.LogError("Error in MissionsView: MissionCard3 not set in the inspector.", gameObject);
		}
	}

	public override void Start()
	{
		base.Start();

		// A null eventArgs marks this direct call, which skips the unsubscribe and success check
		// in MissionLoaded.
		if (MissionManager.Instance.MissionsLoaded)
		{
			MissionLoaded(MissionManager.Instance, null);
		}
		else
		{
			MissionManager.Instance.MissionsLoadedEvent += MissionLoaded;
		}
	}

	protected override void PlayDisappearAnimation(TransitionAnimationFinishedCallback transitionFinishedCallback)
	{
		base.PlayDisappearAnimation(transitionFinishedCallback);

		// Hiding the whole view also slides out an open list and resets the flag.
		if (_missionListVisible)
		{
			PlayAnimation("MissionList-Out");
			_missionListVisible = false;
		}
	}

	public override void Update()
	{
		base.Update();

		if (VisibilityState == UIViewVisibilityState.Visible && _missionListVisible && Input.GetKey(KeyCode.Escape))
		{
			OnMissionsButtonPressed();
		}
	}

	public void OnMissionsButtonPressed()
	{
		AudioManager.Instance.Play2DSoundFx("menu", "button2", false, true);

		if (_missionListVisible)
		{
			PlayAnimation("MissionList-Out");

			Analytics.EndTimedEvent("Missions");
		}
		else
		{
			PlayAnimation("MissionList-In");

			// A snapshot of player progress, attached to the timed event when the list opens.
			var parameters = new Dictionary<string, object>
			{
				{"rank", RankManager.CurrentRank},
				{"furtest_level", GameManager.Instance.Statistics.GetLevelNameOfFurtestCompletedLevel()},
				{"coins", GameManager.Instance.Inventory.AvailableCoins},
				{"rewinds", GameManager.Instance.Inventory.AvailableRewinds},
				{"gold_rewinds", GameManager.Instance.Inventory.TotalGoldRewinds}
			};
			Analytics.StartTimedEvent("Missions", parameters);
		}

		// The flag flips after the animation call, so the branch above read the state from before
		// the toggle.
		_missionListVisible = !_missionListVisible;

		OnMissionClicked(new MissionClickedArgs(_missionListVisible));
	}

	public void HideMissionList()
	{
		if (_missionListVisible)
		{
			PlayAnimation("MissionList-Out");
			_missionListVisible = !_missionListVisible;

			Analytics.EndTimedEvent("Missions");
		}
	}

	private void MissionLoaded(MissionManager sender, MissionsLoadedEventArgs eventArgs)
	{
		if (eventArgs != null)
		{
			sender.MissionsLoadedEvent -= MissionLoaded;
			// On the event path the handler unsubscribes so it runs only once. If loading failed,
			// the cards are left unset.
			if (!eventArgs.Succes) return;
		}
        
		// Needs at least three active missions; card n shows ActiveMissions[n-1].
		MissionCard1.Mission = MissionManager.Instance.ActiveMissions[0];
		MissionCard2.Mission = MissionManager.Instance.ActiveMissions[1];
		MissionCard3.Mission = MissionManager.Instance.ActiveMissions[2];
	}
}
