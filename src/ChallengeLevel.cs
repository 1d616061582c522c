/*
 * Level entry with a name label: LevelClicked raises LevelClickedEvent with this entry as sender
 * and empty arguments.
 */
using UnityEngine;

public class ChallengeLevel : MonoBehaviour {

	public delegate void LevelClickedDelegate (ChallengeLevel sender, LevelClickedEventArgs eventArgs);

	public event LevelClickedDelegate LevelClickedEvent;

	#region Properties
	public string Name { get; set; }
	#endregion

	#region Fields
	public UILabel NameLabel;
	#endregion

	private void OnLevelClicked (LevelClickedEventArgs eventArgs) {
		// Copying to a local first means the handler cannot become null between the check and the
		// call.
		LevelClickedDelegate levelClickedEvent = LevelClickedEvent;
		if (levelClickedEvent != null)
			levelClickedEvent (this, eventArgs);
	}

	public void Awake () {
		if(NameLabel == null) {
			Debug.LogError("Error in ChallengeLevel: NameLabel not set in the inspector.", gameObject);
		}
	}

	public void LevelClicked () {
		OnLevelClicked(new LevelClickedEventArgs ());
	}
}

public class LevelClickedEventArgs {}
