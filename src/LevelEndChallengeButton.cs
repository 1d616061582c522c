/*
 * Drives a level-end challenge button through five display states by choosing which child object
 * is active and whether the UIButton is enabled. Reset picks the state from the Facebook login
 * status, any existing outgoing challenge and the SendingChallenge flag, checked in that order. A
 * click while logged out swaps the LevelEnd view for FacebookOptions through the UIManager found
 * among the parents. A click while logged in raises ShowChallengeEvent for a listener.
 * ChallengeCreated is the result callback: it clears the sending flag and shows Sent or Failed.
 */
using UnityEngine;

public class LevelEndChallengeButton : MonoBehaviour
{
	#region Enums
	
	private enum ButtonState
	{
		Normal,
		Sending,
		Sent,
		Failed,
		NotConnected
	}
	
	#endregion

    #region Delegates
    public delegate void ShowChallengeDelegate(LevelEndChallengeButton sender, ShowChallengeArgs eventArgs);
    #endregion
    
    #region Events
    public event ShowChallengeDelegate ShowChallengeEvent;
    #endregion
	
    #region Properties
    /// <summary>
    /// Reset reads this flag once to show the Sending state and then clears it. ChallengeCreated
    /// also clears it.
    /// </summary>
    public bool SendingChallenge { get; set; }
	#endregion
    
	#region Variables

	public GameObject ChallengeLabel;
	public GameObject ChallengeSendingContainer;
	public GameObject ChallengeSentContainer;
	public GameObject ChallengeFailedContainer;
    public GameObject ChallengeNotConnectedContainer;
	private UIButton _button;
    private UIManager _uiManager;
    
	#endregion
    
    #region methods
    
    private void OnShowChallenge(ShowChallengeArgs eventArgs)
    {
        if(ShowChallengeEvent != null)
        {
            ShowChallengeEvent(this, eventArgs);
        }
    }
    
	public void Awake()
	{
        SendingChallenge = false;
        _button = GetComponent<UIButton>();
		// These checks only log. ShowState calls SetActive on all five objects, so each one must
		// be assigned in the inspector.
		if(ChallengeLabel == null)
			Debug.LogError("Error in LevelEndChallengeButton: ChallengeLabel not set in the inspector.", gameObject);
		if(ChallengeSendingContainer == null)
			Debug.LogError("Error in LevelEndChallengeButton: ChallengeSendingContainer not set in the inspector.", gameObject);
		if(ChallengeSentContainer == null)
			Debug.LogError("Error in LevelEndChallengeButton: ChallengeSentContainer not set in the inspector.", gameObject);
		if(ChallengeFailedContainer == null)
			Debug.LogError("Error in LevelEndChallengeButton: ChallengeFailedContainer not set in the inspector.", gameObject);
		if(ChallengeNotConnectedContainer == null)
			Debug.LogError("Error in LevelEndChallengeButton: ChallengeNotConnectedContainer not set in the inspector.", gameObject);
		// Searches up the parent chain. OnChallengeButtonClicked needs this to switch views when
		// the user is not logged in.
		_uiManager = NGUITools.FindInParents<UIManager>(gameObject);
    }
	
	/// <summary>
	/// The checks run in priority order. For example, if the user is logged in, an outgoing
	/// challenge exists and SendingChallenge is true, the button shows Sent and the flag stays
	/// true.
	/// </summary>
	public void Reset()
	{
		if (!FennoRo.Network.YetiFacebook.IsLoggedIn)
		{
			ShowState(ButtonState.NotConnected);
		}
		else if(FennoRo.GamePlay.GameManager.Instance.OutgoingChallenge != null)
		{
			ShowState(ButtonState.Sent);
		}
		else if(SendingChallenge == true)
		{
			ShowState(ButtonState.Sending);
            // The flag is cleared so the next Reset does not show Sending again unless something
            // sets the flag again.
            SendingChallenge = false;
		}
		else
		{
			ShowState(ButtonState.Normal);
		}
	}
	private void ShowState(ButtonState state)
	{
		// Everything is switched off first so exactly one object ends up visible. Only Normal and
		// NotConnected turn the button back on, so Sending, Sent and Failed leave it unclickable.
		_button.isEnabled = false;
		
		ChallengeLabel.SetActive(false);
		ChallengeSentContainer.SetActive(false);
		ChallengeSendingContainer.SetActive(false);
		ChallengeFailedContainer.SetActive(false);
		ChallengeNotConnectedContainer.SetActive(false);
		
		switch(state)
		{
		case ButtonState.Normal:
			_button.isEnabled = true;
			ChallengeLabel.SetActive(true);
			break;
		case ButtonState.Sending:
			ChallengeSendingContainer.SetActive(true);
			break;
		case ButtonState.Sent:
			ChallengeSentContainer.SetActive(true);
			break;
		case ButtonState.Failed:
			ChallengeFailedContainer.SetActive(true);
			break;
		case ButtonState.NotConnected:
			_button.isEnabled = true;
			ChallengeNotConnectedContainer.SetActive(true);
			break;
		}
	}
	
	public void OnChallengeButtonClicked()
	{
		if(!FennoRo.Network.YetiFacebook.IsLoggedIn)
		{
			// Passing true makes the hide play its transition. HideUIView returns null without
			// hiding if LevelEnd is not visible or is AlwaysVisible.
			_uiManager.HideUIView("LevelEnd", true);
            _uiManager.ShowUIView("FacebookOptions");
		}
		else
		{
			OnShowChallenge(new ShowChallengeArgs());
		}
	}
	
	private void OnLoggedInToFacebook (RalviTra.Library.Social.Facebook.FacebookTF facebook, FennoRo.Network.LogInEventArgs eventArgs)
	{
		if(eventArgs.Success)
        {
			OnShowChallenge(new ShowChallengeArgs());
        }
		// Unsubscribes whether or not the login succeeded, so each subscription handles exactly
		// one login result.
		FennoRo.Network.YetiFacebook.LoggedInEvent -= OnLoggedInToFacebook;
	}
	
	public void ChallengeCreated(FennoRo.Network.Error error, params object[] objects)
	{
		SendingChallenge = false;
		// Any error value other than None counts as a failure.
		if(error == FennoRo.Network.Error.None)
		{
			ShowState(ButtonState.Sent);
		}
		else
		{
			ShowState(ButtonState.Failed);
		}
	}
	#endregion
}
