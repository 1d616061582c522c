/*
 * Displays one mission's name, description and star icon. When MissionManager reports that the
 * mission this card shows was replaced, the card switches to the new one. It subscribes in Awake
 * and unsubscribes in OnDestroy.
 */
using UnityEngine;

using FennoRo.GamePlay;

public class MissionCard : MonoBehaviour {
	
	public UILabel NameLabel;
	public UILabel DescriptionLabel;
	public UISprite Icon;
	
	private Mission _mission;
	public Mission Mission {
		get { return _mission; }
		set {
			// Assigning the same mission again leaves the labels untouched.
			if(Mission == value)
				return;

			_mission = value;
			
			// Null clears the field but leaves the old texts visible and the active state
			// unchanged.
			if(Mission == null)
				return;
			
			NameLabel.text = Mission.MissionData.MissionName;
			DescriptionLabel.text = Mission.MissionData.MissionDescription;
			// A StarRating of 3 gives the sprite name "Star3".
			Icon.spriteName = "Star" + Mission.MissionData.StarRating;
			gameObject.SetActive(true);
		}
	}
	
	public void Awake () {
		if(NameLabel == null) {
			Debug.LogError("Error in MissionCard: NameLabel not set in the inspector.", gameObject);
		} 
		
		if(DescriptionLabel == null) {
			Debug.LogError("Error in MissionCard: DescriptionLabel not set in the inspector.", gameObject);
		} 
		
		if(Icon == null) {
			Debug.LogError("Error in MissionCard: Icon not set in the inspector.", gameObject);
		} 

		MissionManager.Instance.NewMissionSelectedEvent += this.NewMission;
	}

	public void OnDestroy () {
		MissionManager.Instance.NewMissionSelectedEvent -= this.NewMission;
	}

	private void NewMission (MissionManager sender, NewMissionSelectedEventArgs eventArgs) {
		// Cards showing any other mission ignore the event.
		if(eventArgs.OldMission != this.Mission)
			return;

		this.Mission = eventArgs.NewMission;
	}
}
