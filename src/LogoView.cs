/*
 * Shows the logo screen and goes on to the main menu once both the display delay has passed and
 * the version check has answered, in whichever order they finish. On going on it may open one
 * blocking popup. It reports that through IsBlockingMenu, which raises BlockingChangedEvent so
 * listeners can hold back the menu.
 */
using System.Collections;

using UnityEngine;
using FennoRo.GamePlay;

public class LogoView : NGUIView
{
	public float Delay;

	/// <summary>
	/// A latch shared by WaitAndHide and VersionCallback. The first of the two to finish sets it,
	/// and the second finds it set and calls GoToMainMenu.
	/// </summary>
	private bool _continue;

	private VersionChecker.VersionState _versionState;

	public class BlockingChangedArgs
	{
		public BlockingChangedArgs(bool isBlocking)
		{
			IsBlocking = isBlocking;
		}

		public bool IsBlocking { get; private set; }
	}

	public delegate void BlockingChangedDelegate(LogoView sender, BlockingChangedArgs eventArgs);

	public event BlockingChangedDelegate BlockingChangedEvent;

	private bool _isBlockingMenu;
	public bool IsBlockingMenu
	{
		get { return _isBlockingMenu; }
		set
		{
			// The event fires only when the value actually changes, so setting the same value
			// twice raises it once.
			if (_isBlockingMenu == value) return;

			_isBlockingMenu = value;
			OnBlockingChanged(new BlockingChangedArgs(_isBlockingMenu));
		}
	}
	private void OnBlockingChanged(BlockingChangedArgs eventArgs)
	{
		BlockingChangedDelegate handler = BlockingChangedEvent;
		if (handler != null) handler(this, eventArgs);
	}

	protected override void Show(UIViewVisibilityState previousVisibilityState)
	{
		base.Show(previousVisibilityState);

		_continue = false;
		
		// Reset to false here so that a later switch to true raises the event again.
		IsBlockingMenu = false;

		VersionChecker.CheckVersion(VersionCallback);

		StartCoroutine(WaitAndHide());
	}

	IEnumerator WaitAndHide()
	{
		yield return new WaitForSeconds(Delay);
		if (!_continue)
		{
			_continue = true;
			yield break;
		}

		GoToMainMenu();
	}

	void VersionCallback(VersionChecker.VersionState state, params object[] values)
	{
		_versionState = state;
		if (!_continue)
		{
			_continue = true;
			return;
		}

		GoToMainMenu();
	}

	void GoToMainMenu()
	{
		// At most one popup opens, in this order of priority: an outdated version, then the
		// Facebook request on the third session when not connected, then the rating prompt on the
		// fifth session.
		if (_versionState == VersionChecker.VersionState.Outdated)
		{
			UIManager.ShowUIView("VersionUpdate");
			IsBlockingMenu = true;
		}
		else if (GameManager.Instance.Settings.SessionCount == 3 && !GameManager.Instance.Settings.FacebookConnected)
		{
			UIManager.ShowUIView("ConnectFacebookRequest");
			IsBlockingMenu = true;
		}
		else if (GameManager.Instance.Settings.SessionCount == 5)
		{
			UIManager.ShowUIView("Rate");
			IsBlockingMenu = true;
		}

		UIManager.HideUIView(Name);

		GameManager.Instance.ShowStartMenu();
	}
}
