/*
 * Base view for picking one Facebook friend as a challenge target. Once Facebook is logged in, it
 * builds one card per friend under the grid, sorted by first then last name. All cards share one
 * file downloader. Card selection events feed SelectedFriend, which deselects the previous card
 * and enables the send button only while a friend is chosen. Deep memory clean events release card
 * thumbnails, and OnDestroy removes the subscriptions made in Awake and Start.
 */
using System.Linq;
using RalviTra.Library.Social.Facebook;
using UnityEngine;
using FennoRo.GamePlay;
using FennoRo.Network;
using System.Text;

public class ChallengeFriendSelectView : NGUIView {

	public GameObject FacebookFriendPrefab;
	public UIGrid FriendsGrid;
	public UIDraggablePanel DraggablePanel;
	private FacebookFriendCard _selectedFriend;

	#region Properties
	public ChallengeType ChallengeType { get; set; }

	/// <summary>
	/// Gives "Send &lt;type&gt; to &lt;name&gt;" when a friend is chosen, or "Send &lt;type&gt; to:
	/// " otherwise.
	/// </summary>
	protected string Title {
		get {
			StringBuilder builder = new StringBuilder("Send ");
			builder.Append(ChallengeType.TypeString());
			builder.Append(" to");
			if(SelectedFriend != null) {
				builder.Append(" ");
				builder.Append(SelectedFriend.NameLabel.text);
			} else {
				builder.Append(": ");
			}
			return builder.ToString();
		}
	}

	protected FacebookFriendCard SelectedFriend { 
		get { return _selectedFriend; } 
		set {
			// The field changes before the old card is deselected. If Select(false) raises
			// SelectedEvent, FriendSelected then sees a sender that is no longer SelectedFriend
			// and keeps the new choice.
			FacebookFriendCard oldFriend = _selectedFriend;
			_selectedFriend = value;

			if(oldFriend != null) {
				oldFriend.Select(false);
			}

			SendButton.isEnabled = _selectedFriend != null;
		} 
	}
	#endregion

	#region Fields
	public UIButton SendButton;

	private FileDownloader _fileDownloader;

	private readonly System.Collections.Generic.List<FacebookFriendCard> _users = new System.Collections.Generic.List<FacebookFriendCard>();
	#endregion

	public override void OnDestroy () {
		base.OnDestroy();
		Reset();
		_selectedFriend = null;
		_fileDownloader = null;
		MemoryManager.FreeMemoryEvent -= OnFreeMemoryEvent;
		YetiFacebook.LoggedInEvent -= FacebookLoggedIn;
	}

	public override void Awake () {
		base.Awake();
		if(FacebookFriendPrefab == null) {
			Debug.LogError("Error in ChallengeView: Facebook friend prefab not set in the inspector.", gameObject);
		}
		if(FriendsGrid == null) {
			Debug.LogError("Error in ChallengeView: grid not set in the inspector.", gameObject);
		}
		if(DraggablePanel == null) {
			Debug.LogError("Error in ChallengeView: draggable panel not set in the inspector.", gameObject);
		}

		// One downloader is shared by every card created in AddFriend.
		_fileDownloader = gameObject.AddComponent<FileDownloader>();
		MemoryManager.FreeMemoryEvent += OnFreeMemoryEvent;
	}

	public override void Start () {
		base.Start();
		YetiFacebook.LoggedInEvent += FacebookLoggedIn;
		// Covers an existing login at once; the null eventArgs marks this direct call, so the
		// success check is skipped.
		if(YetiFacebook.IsLoggedIn) {
			FacebookLoggedIn (FacebookTF.Instance, null);
		}
	}

	private void FacebookLoggedIn (FacebookTF facebook, LogInEventArgs eventArgs) {
		if(eventArgs != null && !eventArgs.Success) return;

		// DestroyImmediate removes old cards right away, so the Reposition below lays out only the
		// new ones.
		foreach(FacebookFriendCard friend in _users) {
			DestroyImmediate(friend.gameObject);
		}
		_users.Clear ();

		//sort friends
		var sortedUsers = facebook.FriendsData.OrderBy(user => user.FirstName).ThenBy(user => user.LastName);
		foreach(var user in sortedUsers) AddFriend(user);
		FriendsGrid.Reposition();
	}
		
	protected override void Show (UIViewVisibilityState previousVisibilityState) {
		base.Show(previousVisibilityState);

		FriendsGrid.Reposition ();
		DraggablePanel.ResetPosition();
		SendButton.isEnabled = _selectedFriend != null;
	}

	private void AddFriend(FacebookUser user) {
		GameObject newFriend = Instantiate(FacebookFriendPrefab) as GameObject;
		if(newFriend == null) {
			Debug.LogError("Could not instatiate facebook friend card prefab.", gameObject);
			return;
		}
		
		FacebookFriendCard friendScript = newFriend.GetComponent<FacebookFriendCard>();
		if(friendScript == null) {
			Debug.LogError("Could not find the facebook friend script on the prefab.", gameObject);
			Destroy(newFriend);
			return;
		}
		
		friendScript.Downloader = _fileDownloader;
		friendScript.ParentPanel = DraggablePanel.transform;
		friendScript.User = user;
		// This subscription is removed again in Reset.
		friendScript.SelectedEvent += FriendSelected;
		friendScript.DragablePanelContents.draggablePanel = DraggablePanel;
		_users.Add(friendScript);

		Transform newTransform = newFriend.transform;
		// Reparenting keeps world scale, so local scale is reset to one; being under the grid lets
		// Reposition place the card.
		newTransform.parent = FriendsGrid.transform;
		newTransform.localScale = Vector3.one;
	}

	private void FriendSelected (FacebookFriendCard sender, SelectedArgs eventArgs) {
		// A deselect clears the choice only when it comes from the current card; any select
		// replaces it.
		if(!eventArgs.Selected) {
			if(sender == SelectedFriend) {
				SelectedFriend = null;
			}
		} else {
			SelectedFriend = sender;
		}
	}

	private void Reset () {
		foreach(FacebookFriendCard friend in _users) {
			friend.SelectedEvent -= FriendSelected;
			Destroy(friend.gameObject);
		}
		_users.Clear ();
	}

	private void OnFreeMemoryEvent (FreeMemorygArgs eventArgs) {
		// Shallow cleans are ignored. Deeper cleans release every card's thumbnail and pass
		// whether this view is inactive in the hierarchy.
		if (eventArgs.MemoryCleanType == MemoryManager.MemoryCleanType.CleanShallow)
			return;
		
		GameObject thisObject = gameObject;
		foreach (FacebookFriendCard friend in _users) {
			friend.ReleaseThumbnail(!thisObject.activeInHierarchy);
		}
	}
}
