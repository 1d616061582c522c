/*
 * Lists the player's friends' scores for the current level in a scrollable grid. Show restores the
 * panel scale and requests the friends leaderboard. The callback builds one FacebookLeaderEntry
 * per score under the grid and then repositions it. Hide runs Reset, which destroys every entry
 * and shrinks the panel to zero scale, so each showing starts from an empty grid. The scale cached
 * in Awake is what lets Show undo that shrink.
 */
using UnityEngine;
using FennoRo.GamePlay;
using FennoRo.Network;

public class FacebookLeaderView : NGUIView 
{
	public GameObject LeaderEntryPrefab;
	public UIGrid LeaderBoardGrid;
	public UIDraggablePanel DraggablePanel;
	/// <summary>
	/// Holds the panel scale set in the inspector, read once in Awake, so Show can undo the zero
	/// scale that Reset applies.
	/// </summary>
	private Vector3 draggableScale;

	public override void Awake() 
	{
		base.Awake();

		// Check that needed fields are set
		if(this.LeaderEntryPrefab == null)
		{
			Debug.LogError("Error in FacebookLeaderView: Leader entry prefab not set in the inspector.", this.gameObject);
		}
		if(this.LeaderBoardGrid == null)
		{
			Debug.LogError("Error in FacebookLeaderView: grid not set in the inspector.", this.gameObject);
		}
		if(this.DraggablePanel == null)
		{
			Debug.LogError("Error in FacebookLeaderView: draggable panel not set in the inspector.", this.gameObject);
		}
		else
		{
			this.draggableScale = this.DraggablePanel.scale;
		}
	}

	protected override void Show(UIViewVisibilityState previousVisibilityState)
	{
		base.Show(previousVisibilityState);
		// Reset sets the scale to zero on every hide, so the panel stays invisible unless the
		// cached scale is put back here.
		this.DraggablePanel.scale = this.draggableScale;
		FacebookLeaderboards.GetFriendsLeaderboard(GameManager.Instance.CurrentLevelName, this.FacebookLeaderboardCallback);
	}

	/// <summary>
	/// Receives the leaderboard request's result. On failure or a null board it only logs and adds
	/// no entries.
	/// </summary>
	private void FacebookLeaderboardCallback(bool success, ILeaderboard leaderboard, params object[] values)
	{
		if(!success)
		{
			Debug.Log("failed");
			return;
		}

		if(leaderboard == null)
		{
			Debug.Log("no leaderboard");
			return;
		}

		foreach (IScore score in leaderboard.Scores)
		{
			AddScore(score);
		}

		// Repositioning once after every entry is parented lays out the whole batch in a single
		// grid pass.
		this.LeaderBoardGrid.Reposition();
	}

	private void AddScore(IScore score)
	{
		Debug.Log(score.User.UserName + " " + score.ScoreValue);
		
		// The "as GameObject" cast yields null, not an exception, if instantiation returns
		// something else, and the check below handles that.
		GameObject entry = GameObject.Instantiate(this.LeaderEntryPrefab) as GameObject;
		
		if(entry == null)
		{
			Debug.LogError("Could not instatiate leader entry prefab.", this.gameObject);
			return;
		}
		
		FacebookLeaderEntry leaderEntry = entry.GetComponent<FacebookLeaderEntry>();
		
		if(leaderEntry == null)
		{
			Debug.LogError("Could not find the facebook leader entry script on the prefab.", this.gameObject);
			// Destroying the orphan copy keeps a prefab without the entry script from leaving
			// stray objects in the scene.
			GameObject.Destroy(entry);
			return;
		}
		
		leaderEntry.Score = score;
		
		Transform trans = entry.transform;
		trans.parent = this.LeaderBoardGrid.transform;
		// Changing the parent keeps the world scale, so the local scale is reset to one to match
		// the grid's own scaling.
		trans.localScale = Vector3.one;
	}

	private void Reset()
	{
		// Passing true also collects inactive entries, so hidden rows are destroyed along with the
		// visible ones.
		foreach(FacebookLeaderEntry leaderEntry in this.LeaderBoardGrid.transform.GetComponentsInChildren<FacebookLeaderEntry>(true))
		{
			GameObject.Destroy(leaderEntry.gameObject);
		}
		
		this.DraggablePanel.scale = Vector3.zero;
	}

	protected override void Hide(UIViewVisibilityState previousVisibilityState)
	{
		base.Hide(previousVisibilityState);
		this.Reset();
	}

	public void BackPressed()
	{
		// LevelEnd is shown before this view is hidden, so a view is always on screen during the
		// switch.
		this.UIManager.ShowUIView("LevelEnd");
		this.UIManager.HideUIView(this.Name, false);
	}
}
