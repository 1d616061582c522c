using System;

using UnityEngine;

/// <summary>
/// Contains the arguments for the CheckPointTriggeredEvent.
/// </summary>
public class CheckpointTriggeredEventArgs : System.EventArgs
{
	/// <summary>
	/// Carries no data; the checkpoint comes in as the sender.
	/// </summary>
	public CheckpointTriggeredEventArgs()
	{
	}
}
