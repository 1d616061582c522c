/*
 * Carries the outcome of loading a named audio set: whether it succeeded and the set's name.
 */
namespace RalviTra.Library.Audio
{
	using System;

	public class AudioSetLoadedEventArgs : EventArgs
	{
		public AudioSetLoadedEventArgs( bool success, string audioSetName )
		{
			this.Success = success;
			this.AudioSetName = audioSetName;
		}

		public bool Success { get; private set; }
		public string AudioSetName { get; private set; }
	}
}
