/*
 * Shows one leaderboard row by writing a score's user name and value into two labels. Awake only
 * logs which inspector labels are missing, and assigning null to Score leaves both labels as they
 * were.
 */
using System.Globalization;
using UnityEngine;
using FennoRo.Network;

public class FacebookLeaderEntry : MonoBehaviour
{
	public UILabel LabelName;
	public UILabel LabelScore;

	public IScore Score
	{
		set
		{ 
			if(value == null)
			{ 
				return;
			}

			this.LabelName.text = value.User.UserName;
			// Invariant culture makes the score text the same on every device locale, so 1234 is
			// written as "1234" with no group separator.
			this.LabelScore.text = value.ScoreValue.ToString(CultureInfo.InvariantCulture);
		}
	}

	public void Awake()
	{
		if(this.LabelName == null)
		{
			Debug.LogError("Error in FacebookLeaderEntry: Label for the name not set in the inspector.", this.gameObject);
		}
		if(this.LabelScore == null)
		{
			Debug.LogError("Error in FacebookLeaderEntry: Label for the score not set in the inspector.", this.gameObject);
		}
	}
}
