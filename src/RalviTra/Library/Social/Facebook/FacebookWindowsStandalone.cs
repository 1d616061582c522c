/*
 * Standalone Windows Facebook implementation that gets an access token by finding python.exe on
 * the PATH and running a helper script stored directly in the build's data folder. The script's
 * standard output becomes the token unchanged. Any exception is logged and leaves AccessToken
 * null. Logout does nothing, and the game request methods only log an error.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace RalviTra.Library.Social.Facebook
{	public class FacebookWindowsStandalone : FacebookTF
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
        /// Returns null, after logging, for an empty PATH, a missing python.exe or empty script
        /// output; otherwise it returns the output as-is.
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
			
			// PATH is split on ';'; empty or nonexistent directories are skipped.
			string[] pathArray = path.Split (';');
			bool fail = true;
			// The first directory that holds python.exe wins, and the loop ends as soon as fail is
			// cleared.
			for (int i = 0; i < pathArray.Length && fail; i++) {
				string directory = pathArray [i];
				if (string.IsNullOrEmpty (directory) || !Directory.Exists (directory)) {
					continue;
				}
				if (Directory.GetFiles (directory, "python.exe").Length == 0) {
					continue;
				}
				pythonPath = directory;
				if (!pythonPath.EndsWith ("\\")) {
					pythonPath += "\\";
				}
				fail = false;
			}
			
			if (fail) {
				Debug.LogError ("Couldn't find python.exe on this system." + Environment.NewLine + "PATH = " + path);
				return null;
			}

			// The script path is quoted against spaces in dataPath; the app id uses the invariant
			// culture.
			string parameters = "\"" + Application.dataPath + "/GetFacebookAccessTokenWindows.py\"" + " " + AppId.ToString (CultureInfo.InvariantCulture) + " " + permissions;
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
			
			// ReadToEnd blocks until the script closes standard output.
			string output = process.StandardOutput.ReadToEnd ();
            
			if (string.IsNullOrEmpty (output)) {
				Debug.LogError ("Failed to get access token through browser.");
				return null;
			}
			
			return output;
		}

		/// <summary>
		/// Unlike the editor variant, neither game request method calls gameRequestCallback.
		/// </summary>
		public override void SendGameRequest (string title, string message, List<long> recepientIds, string data, SentGameRequestCallback gameRequestCallback, params object[] values)
		{
			Debug.LogError ("GameRequest not available in WindowsStandAlone.");
		}

		public override void SendGameRequestWithFriendSelector (string title, string message, string data, SentGameRequestCallback gameRequestCallback, params object[] values)
		{
			Debug.LogError ("GameRequest not available in WindowsStandAlone.");
		}
    }
}
