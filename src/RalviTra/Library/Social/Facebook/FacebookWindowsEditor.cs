/*
 * Editor-only Facebook implementation that gets an access token by finding python.exe on the PATH
 * and running a helper script from the project's Assets folder. The script's standard output,
 * returned as-is, becomes the token. Any exception along the way is logged and leaves AccessToken
 * null. Logout does nothing, and both game request methods log an error and then call the callback
 * with true and the caller's values.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace RalviTra.Library.Social.Facebook
{	public class FacebookWindowsEditor : FacebookTF
    {	
        protected override void GetAccessToken(string permissions, bool publish)
        {
			try {
				AccessToken = GetAccessTokenThroughPythonScript(permissions);
			} catch (Exception e) {
				Debug.LogError("Error trying to get an access token." + Environment.NewLine + e);
				AccessToken = null;
			}
		}
		
        protected override void DoLogout ()
        {
        }

        /// <summary>
        /// Returns null, after logging, when PATH is empty, no python.exe is found, or the script
        /// prints nothing; otherwise it returns the script's full output.
        /// </summary>
        private string GetAccessTokenThroughPythonScript (string permissions)
		{
			// check for Python.exe on the PATH
			string pythonPath = string.Empty;
			string path = Environment.GetEnvironmentVariable ("PATH");
			if (string.IsNullOrEmpty (path)) {
				Debug.LogError ("Empty PATH environment variable!");
				return null;
			}
			
			// PATH is split on the Windows separator; empty entries and directories that no longer
			// exist are skipped.
			string[] pathArray = path.Split (';');
			bool fail = true;
			// The loop stops at the first directory that contains python.exe, so earlier PATH
			// entries take priority.
			for (int i = 0; i < pathArray.Length && fail; i++) {
				string directory = pathArray [i];
				if (string.IsNullOrEmpty (directory) || !Directory.Exists (directory)) {
					continue;
				}
				if (Directory.GetFiles (directory, "python.exe").Length == 0) {
					continue;
				}
				pythonPath = directory;
				// A trailing backslash lets the executable name be appended directly.
				if (!pythonPath.EndsWith ("\\")) {
					pythonPath += "\\";
				}
				fail = false;
			}
			
			if (fail) {
				Debug.LogError ("Couldn't find python.exe on this system." + Environment.NewLine + "PATH = " + path);
				return null;
			}

			// The script path is quoted because dataPath may contain spaces; the app id is
			// formatted with the invariant culture so the digits do not depend on the machine
			// locale.
			string parameters = "\"" + Application.dataPath + "/Scripts/Social/Facebook/GetFacebookAccessTokenWindows.py\"" + " " + AppId.ToString (CultureInfo.InvariantCulture) + " " + permissions;
			Debug.Log ("Executing " + pythonPath + "python.exe " + parameters);
			Process process = new Process () {
				StartInfo = {
					FileName = pythonPath + "python.exe",
					Arguments = parameters,
					UseShellExecute = false,
					CreateNoWindow = true,
					RedirectStandardOutput = true
				}
			};
			
			process.Start ();
			
			// ReadToEnd blocks until the script closes its output, so the caller waits for the
			// whole token flow to finish.
			string output = process.StandardOutput.ReadToEnd ();
            
			if (string.IsNullOrEmpty (output)) {
				Debug.LogError ("Failed to get access token through browser.");
				return null;
			}
			
			return output;
		}

		public override void SendGameRequest (string title, string message, List<long> recepientIds, string data, SentGameRequestCallback gameRequestCallback, params object[] values)
		{
			Debug.LogError ("GameRequest not available in Editor.");
			// The callback still runs, with true and the caller's values.
			gameRequestCallback (true, values);
		}

		public override void SendGameRequestWithFriendSelector (string title, string message, string data, SentGameRequestCallback gameRequestCallback, params object[] values)
		{
			Debug.LogError ("GameRequest not available in Editor.");
			gameRequestCallback (true, values);
		}
    }
}
