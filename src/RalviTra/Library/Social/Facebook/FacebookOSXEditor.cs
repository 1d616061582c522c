/*
 * Gets a Facebook access token in the Unity editor by running an external Python script instead of
 * using the mobile SDK. GetAccessToken calls the helper, which searches the PATH directories for a
 * Python interpreter, starts the script with the app id and permissions, and reads the script's
 * output as the token. A null result, or any exception, leaves AccessToken null. Logout does
 * nothing, and the game-request methods only log an error.
 */
using System;
using System.Globalization;
using System.Collections.Generic;

using UnityEngine;

namespace RalviTra.Library.Social.Facebook
{
	/// <summary>
	/// Facebook OSX editor encapsulates all access to the facebook sdk when running it in the Unity Editor on Windows.
	/// It does not contain that many features since we cannot use the android and iphone sdk's that way.
	/// </summary>
	public class FacebookOSXEditor : FacebookTF
	{
		public FacebookOSXEditor()
		{
		}
		
		/// <summary>
		/// The publish flag is ignored here: the permissions string is sent as it is.
		/// </summary>
		protected override void GetAccessToken(string permissions, bool publish)
		{
			try
			{
				AccessToken = GetAccessTokenThroughPythonScript(permissions);
			}
			catch (Exception ex)
			{
				Debug.LogError("Error trying to get an access token." + Environment.NewLine + ex);
				AccessToken = null;
			}
		}
		
		protected override void DoLogout()
		{
		}

		private string GetAccessTokenThroughPythonScript(string permissions)
		{
			string pythonPath = string.Empty;
			string pythonExe = "python.exe";
			string search = Environment.GetEnvironmentVariable("PATH");

			if (string.IsNullOrEmpty(search))
			{
				Debug.LogError("Empty PATH environment variable!");
				return null;
			}

			// Splits on the platform's PATH separator (';' on Windows, ':' on OSX).
			string[] pathArray = search.Split(System.IO.Path.PathSeparator);
			bool found = false;
			
			// The loop stops at the first PATH entry that holds python.exe, or else python, so
			// earlier entries win; empty or missing directories are skipped.
			for(int i = 0; i < pathArray.Length && !found; ++i)
			{
				string path = pathArray[i];
				
				if(string.IsNullOrEmpty(path) || !System.IO.Directory.Exists(path)) continue;
					
				string[] pythonLoc = System.IO.Directory.GetFiles(path, "python.exe");
				if (pythonLoc.Length == 0) pythonLoc = System.IO.Directory.GetFiles(path, "python");
				
				if(pythonLoc.Length > 0)
				{
					pythonPath = path;
					pythonExe = System.IO.Path.GetFileName(pythonLoc[0]);
					// Ensures the folder can be joined directly with the interpreter name.
					if (!pythonPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())) pythonPath += System.IO.Path.DirectorySeparatorChar;
					found = true;
				}
			}
			
			if(!found)
			{
				Debug.LogError("Couldn't find python.exe on this system." + Environment.NewLine + "PATH = " + search);
				return null;
			}
			
			string script = "\"" + Application.dataPath + "/Scripts/Social/Facebook/GetFacebookAccessTokenMac.py\"";
			
			// Quotes and backslashes are stripped, and the result is wrapped in quotes so the list
			// passes as one argument; for example a,b"c becomes "a,bc", and null becomes "".
			string safePermissions = "\"" + (permissions ?? string.Empty).Replace("\"", string.Empty).Replace("\\", string.Empty) + "\"";
			// The script receives, in order, its path, the app id in invariant culture, and the
			// permissions.
			string arguments = script + " " + AppId.ToString(CultureInfo.InvariantCulture) + " " + safePermissions;
			
			Debug.Log ("Executing " + pythonPath + pythonExe + " " + arguments);
			
			var startInfo = new System.Diagnostics.ProcessStartInfo();
			startInfo.FileName = pythonPath + pythonExe;
			startInfo.Arguments = arguments;
			startInfo.UseShellExecute = false;
			startInfo.CreateNoWindow = true;
			startInfo.RedirectStandardOutput = true;
			var proc = new System.Diagnostics.Process();
			proc.StartInfo = startInfo;
			proc.Start();
			
			// ReadToEnd blocks until the script closes its output, and the whole text, untrimmed,
			// becomes the token.
			string result = proc.StandardOutput.ReadToEnd();
			if (string.IsNullOrEmpty(result))
			{
				Debug.LogError("Failed to get access token through browser.");
				return null;
			}
			else
			{
				return result;
			}
		}

		public override void SendGameRequest(string title, string message, List<long> recepientIds, string data, SentGameRequestCallback gameRequestCallback, params object[] values) 
		{
			// Nothing is sent, and gameRequestCallback is never invoked.
			Debug.LogError("GameRequest not available in OSXEditor.s");
		}

		public override void SendGameRequestWithFriendSelector(string title, string message, string data, SentGameRequestCallback gameRequestCallback, params object[] values) 
		{
			Debug.LogError("GameRequest not available in OSXEditor.s");
		}
	}
}
