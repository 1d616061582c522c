/*
 * Static wrappers that forward recording start, stop and support checks directly to the Everyplay
 * class; the instance constructor holds no state.
 */
using UnityEngine;

public class EveryplayOverlay
{
	public EveryplayOverlay()
	{

	}

	public static void StartRecording()
	{
		Everyplay.StartRecording();
	}

	public static void StopRecording()
	{
		Everyplay.StopRecording();
	}

	public static bool IsSupported()
	{
		return Everyplay.IsSupported();
	}
}
