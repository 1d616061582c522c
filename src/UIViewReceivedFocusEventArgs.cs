/*
 * Carries the view that just became topmost to UIViewReceivedFocusEvent handlers; it is set once
 * at construction.
 */
using System;

public class UIViewReceivedFocusEventArgs : EventArgs
{
	#region properties
	
	public UIView UIView { get; private set; }
	
	#endregion
	
	#region constructors
	
	public UIViewReceivedFocusEventArgs(UIView uiView)
	{
		UIView = uiView;
	}
	
	#endregion
}
