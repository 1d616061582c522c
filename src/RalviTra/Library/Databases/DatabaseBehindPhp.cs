/*
 * Implements the game's Database operations by sending named requests with string arguments to a
 * remote server through Net.Server, then turning the Hashtable replies into DatabaseCallback or
 * DatabaseWithResponse calls. Each public method builds an argument dictionary and hands the
 * server a private callback, which reads the reply's "success" flag and usually a "data" entry
 * before reporting back. Caller values travel through the server call as extra positional
 * arguments and are read back by index. The order passed to GetRequest or UploadRequest must
 * therefore match what the callback unpacks. Ghost uploads and long friend lists are split into
 * several requests chained from callbacks.
 */
namespace RalviTra.Library.Databases
{
	using System.Collections;
	using System.Collections.Generic;

	public sealed class DatabaseBehindPhp : Database
	{
		/// <summary>
		/// Appended after all argument values in CalculateSignature, so changing it changes every
		/// signature.
		/// </summary>
		private const string Secret = "YOUR_SIGNATURE_SECRET";
		/// <summary>
		/// Upper bound on ids per leaderboard request; GetNextIds takes at most this many, so 950
		/// ids go out as chunks of 400, 400 and 150.
		/// </summary>
		private const int MaxIdPerSend = 400;
		/// <summary>
		/// Owned by this instance; Dispose disposes it and sets it to null, so no request can be
		/// made after disposal.
		/// </summary>
		private Net.Server _server;

		public DatabaseBehindPhp( string hostName, bool useSignature )
		{
			this._server = new Net.Server( hostName );
			// Without useSignature no SignatureCalculation delegate is assigned here.
			if ( useSignature )
			{
				this._server.SignatureCalculation = CalculateSignature;
			}
		}

		/// <summary>
		/// Like the other constructor, but also sets the protocol and how GET arguments are
		/// encoded.
		/// </summary>
		public DatabaseBehindPhp( Net.Protocol protocol, string hostName, Net.GetArgsEncoding getArgsEncoding, bool useSignature )
		{
			this._server = new Net.Server( hostName )
			{
				Protocol = protocol,
				GetArgsEncoding = getArgsEncoding
			};
			if ( useSignature )
			{
				this._server.SignatureCalculation = CalculateSignature;
			}
		}

		/// <summary>
		/// Joins the argument values (not the keys) in enumeration order, appends Secret and hashes
		/// the result. For example, values "5" and "lvl1" hash "5lvl1" followed by Secret. A null
		/// argument list yields an empty string.
		/// </summary>
		private static string CalculateSignature( IEnumerable<KeyValuePair<string, string>> args )
		{
			if ( args == null )
			{
				return string.Empty;
			}

			var stringBuilder = new System.Text.StringBuilder();
			foreach ( var arg in args )
			{
				stringBuilder.Append( arg.Value );
			}

			stringBuilder.Append( Secret );

			return Net.Server.CreateMd5Hash( stringBuilder.ToString() );
		}

		/// <summary>
		/// Uploads one ghost per call: the first ghostData entry is JSON-encoded, stripped of
		/// whitespace, UTF-16 encoded, zipped as entry "ghost" and then removed from the list.
		/// UploadFileCallback calls this again while entries remain, so N ghosts take N uploads
		/// before the challenge is created or updated. ghostData needs at least one entry.
		/// </summary>
		public override bool CreateChallenge( string myName, FennoRo.Network.Challenge challenge, List<Hashtable> ghostData, DatabaseCallback databaseCallback, params object[] values )
		{
			// Used both as the server file name and as the name recorded in GhostFile.
			var timestamp = System.DateTime.Now.ToString( "yyyyMMddHHmmssfffff" );
			var jsonGhost = Extensions.StringExtensions.RemoveWhiteSpaces( IO.MiniJSON.JsonEncode( System.Linq.Enumerable.FirstOrDefault( ghostData ) ) );

			var contents = SharpZipWrapper.CreateZip( System.Text.Encoding.Unicode.GetBytes( jsonGhost ), "ghost" );

			var fileUploadArguments = new Net.Server.FileUploadArguments()
			{
				ArgumentName = "ghost_file",
				Contents = contents,
				ServerFileName = timestamp + ".ghost",
				MimeType = "text/plain"
			};

			// Each uploaded name gets a trailing ';'. Two uploads give "A;B;", which is trimmed to
			// "A;B" when the challenge is sent.
			challenge.GhostFile += timestamp + ";";
			// Removing the sent entry lets UploadFileCallback tell by Count whether more ghosts
			// remain.
			ghostData.RemoveAt( 0 );

			// The trailing arguments come back to UploadFileCallback as values[0..4]: the
			// callback, the challenge, the remaining ghosts, the name and the caller's values
			// array.
			return this._server.UploadRequest( "challenge/ghost_upload", null, fileUploadArguments, this.UploadFileCallback, databaseCallback, challenge, ghostData, myName, values );
		}

		/// <summary>
		/// Continues the CreateChallenge chain after each upload. With fewer than five values
		/// nothing is reported to the caller.
		/// </summary>
		private void UploadFileCallback( bool success, Hashtable response, params object[] values )
		{
			if ( values.Length < 5 )
			{
				return;
			}

			var uploadSuccess = false;
			if ( success && response != null && response.ContainsKey( "success" ) )
			{
				// A missing key, or text other than true/false in any case, leaves uploadSuccess
				// false.
				bool.TryParse( response["success"].ToString(), out uploadSuccess );
			}

			var challenge = values[1] as FennoRo.Network.Challenge;
			var ghostData = values[2] as List<Hashtable>;
			var myName = values[3].ToString();
			var callbackArgs = values[4] as object[];

			if ( uploadSuccess && challenge != null && ghostData != null )
			{
				var databaseCallback = values[0] as DatabaseCallback;
				if ( ghostData.Count > 0 )
				{
					this.CreateChallenge( myName, challenge, ghostData, databaseCallback, callbackArgs );
				}
				else
				{
					// A challenge that already has an id (anything but -1) is updated with the new
					// ghost list instead of being created.
					if ( challenge.ChallengeId != -1 )
					{
						this.UpdateChallenge( myName, challenge, databaseCallback, callbackArgs );
					}
					else
					{
						var args = new Dictionary<string, string>()
					{
						{ "starter_name", myName },
						{ "starter_user_id", challenge.ChallengeStarterId.ToString( System.Globalization.CultureInfo.InvariantCulture ) },
						{ "reciever_user_id", challenge.ChallengeTargetId.ToString( System.Globalization.CultureInfo.InvariantCulture ) },
						{ "type", ( ( int )challenge.ChallengeType ).ToString( System.Globalization.CultureInfo.InvariantCulture ) },
						{ "data", challenge.ChallengeValue },
						{ "ghost_file", challenge.GhostFile.TrimEnd( ';' ) }
					};

						this._server.GetRequest( "challenge/create_challenge", args, DefaultServerCallback, databaseCallback, callbackArgs );
					}
				}
			}
			else
			{
				// Passing false makes DefaultServerCallback report failure whatever the response
				// says.
				DefaultServerCallback( false, response, values[0], callbackArgs );
			}
		}

		public override bool GetUserChallenges( long facebookId, DatabaseWithResponse databaseCallback, params object[] values )
		{
			var args = new Dictionary<string, string>()
			{
				{ "facebook_id", facebookId.ToString( System.Globalization.CultureInfo.InvariantCulture ) }
			};

			return this._server.GetRequest( "challenge/get_challenges", args, ( suc, resp, vals ) => this.CallbackUserChallenges( suc, resp, databaseCallback, vals ), values );

		}

		/// <summary>
		/// Reports success only when the transport succeeded, the reply's "success" parses as true
		/// and "data" is present. response is dereferenced only after status is true, so a null
		/// response is reported as failure.
		/// </summary>
		private void CallbackUserChallenges( bool success, Hashtable response, DatabaseWithResponse databaseCallback, params object[] values )
		{
			if ( databaseCallback == null )
			{
				return;
			}

			var callbackSuccess = false;
			if ( success && response != null && response.ContainsKey( "success" ) )
			{
				bool.TryParse( response["success"].ToString(), out callbackSuccess );
			}

			if ( !callbackSuccess || !response.Contains( "data" ) )
			{
				databaseCallback( false, null, values );
				return;
			}

			databaseCallback( true, response["data"], values );
		}

		/// <summary>
		/// Status and Winner are sent as their integer values; ghost_file drops the trailing ';'
		/// left by CreateChallenge.
		/// </summary>
		public override bool UpdateChallenge( string myName, FennoRo.Network.IChallenge challenge, DatabaseCallback databaseCallback, params object[] values )
		{
			var args = new Dictionary<string, string>()
			{
				{ "challenger_name", myName },
				{ "challenge_id", challenge.ChallengeId.ToString( System.Globalization.CultureInfo.InvariantCulture ) },
				{ "starter_id", challenge.ChallengeStarterId.ToString( System.Globalization.CultureInfo.InvariantCulture ) },
				{ "reciever_id", challenge.ChallengeTargetId.ToString( System.Globalization.CultureInfo.InvariantCulture ) },
				{ "data", challenge.ChallengeValue },
				{ "status", ( ( int )challenge.Status ).ToString( System.Globalization.CultureInfo.InvariantCulture ) },
				{ "winner", ( ( int )challenge.Winner ).ToString( System.Globalization.CultureInfo.InvariantCulture ) },
				{ "ghost_file", challenge.GhostFile.TrimEnd( ';' ) }
			};

			return this._server.GetRequest( "challenge/update_challenge", args, DefaultServerCallback, databaseCallback, values );
		}

		public override bool PostScoreToFacebook( string levelName, int score, long facebookId, DatabaseCallback databaseCallback, params object[] values )
		{
			// database access
			var parameters = new Dictionary<string, string>()
			{
				{ "facebook_id", facebookId.ToString( System.Globalization.CultureInfo.InvariantCulture ) },
				{ "level_name", levelName },
				{ "value", score.ToString( System.Globalization.CultureInfo.InvariantCulture ) }
			};

			return this._server.GetRequest( "leaderboard/add_entry", parameters, DefaultServerCallback, databaseCallback, values );
		}

		/// <summary>
		/// Sends the first chunk of up to MaxIdPerSend ids, and ReadFacebookLeaderboardSplitted
		/// sends the rest. The caller's facebookIds list is emptied as chunks are taken.
		/// </summary>
		public override bool ReadFacebookLeaderboard( string levelName, List<long> facebookIds, DatabaseWithResponse databaseCallback, params object[] values )
		{
			// database access
			var parameters = new Dictionary<string, string>()
			{
				{ "facebook_users", this.GetNextIds( ref facebookIds) },
				{ "level_name", levelName }
			};

			return this._server.GetRequest( "leaderboard/get_entries", parameters, ( success, response, vals ) => this.ReadFacebookLeaderboardSplitted( success, response, levelName, facebookIds, new List<object>(), databaseCallback, vals ), values );
		}

		public override bool ReadWorldLeaderboard( string levelName, DatabaseWithResponse databaseCallback, params object[] values )
		{
			// database access
			var parameters = new Dictionary<string, string>()
			{
				{ "level_name", levelName }
			};

			// An empty id list makes ReadFacebookLeaderboardSplitted finish after this single
			// reply, so the world board arrives as a one-element list.
			return this._server.GetRequest( "leaderboard/get_entries_world", parameters, ( success, response, vals ) => this.ReadFacebookLeaderboardSplitted( success, response, levelName, new List<long>(), new List<object>(), databaseCallback, vals ), values );
		}

		/// <summary>
		/// Takes up to MaxIdPerSend ids from the front, joins them with ';' and removes them from
		/// the list. For example, [1,2,3] gives "1;2;3" and leaves the list empty.
		/// </summary>
		private string GetNextIds( ref List<long> todoIds )
		{
			var toTake = UnityEngine.Mathf.Min( todoIds.Count, MaxIdPerSend );
			// Every id is converted to text, but only the first toTake are joined.
			var serverParameter = string.Join( ";", System.Linq.Enumerable.ToArray( System.Linq.Enumerable.Select( todoIds, id => id.ToString( System.Globalization.CultureInfo.InvariantCulture ) ) ), 0, toTake );
			todoIds.RemoveRange( 0, toTake );
			return serverParameter;
		}

		private void ReadFacebookLeaderboardSplitted( bool success, Hashtable response, string levelName, List<long> todoIds, List<object> dataList, DatabaseWithResponse databaseCallback, params object[] values )
		{
			var status = false;
			if ( success && response != null && response.ContainsKey( "success" ) )
			{
				bool.TryParse( response["success"].ToString(), out status );
			}

			if ( !status || !response.Contains( "data" ) )
			{
				if ( databaseCallback != null )
				{
					databaseCallback( false, null, values );
				}

				return;
			}

			dataList.Add( response["data"] );

			if ( todoIds.Count == 0 )
			{
				if ( databaseCallback != null )
				{
					databaseCallback( true, dataList, values );
				}
				return;
			}

			// database access
			var parameters = new Dictionary<string, string>()
			{
				{ "facebook_users", this.GetNextIds( ref todoIds ) },
				{ "level_name", levelName }
			};

			this._server.GetRequest( "leaderboard/get_entries", parameters, ( suc, resp, vals ) => this.ReadFacebookLeaderboardSplitted( suc, resp, levelName, todoIds, dataList, databaseCallback, vals ), values );
		}

		public override bool DeleteChallenge( int challengeId, DatabaseCallback databaseCallback, params object[] values )
		{
			var args = new Dictionary<string, string>()
			{
				{ "challenge_id", challengeId.ToString( System.Globalization.CultureInfo.InvariantCulture ) }
			};

			return this._server.GetRequest( "challenge/delete_challenge", args, DefaultServerCallback, databaseCallback, values );

		}

		public override bool ReserveChallengeId( FennoRo.Network.ChallengeType challengeType, DatabaseWithResponse databaseCallback, params object[] values )
		{
			var args = new Dictionary<string, string>()
			{
				{ "challenge_type", ( ( int )challengeType).ToString( System.Globalization.CultureInfo.InvariantCulture ) }
			};
			return this._server.GetRequest( "challenge/reserve_challenge_id", args, ( suc, resp, vals ) => this.ReserveChallengeCallback( suc, resp, databaseCallback, vals ), values );
		}

		/// <summary>
		/// Only a data Hashtable holding "challenge_id" counts as a reserved id; that value is
		/// passed on as it is.
		/// </summary>
		private void ReserveChallengeCallback( bool success, Hashtable response, DatabaseWithResponse databaseCallback, params object[] values )
		{
			if ( databaseCallback == null )
			{
				return;
			}

			var callbackSuccess = false;
			if ( success && response != null && response.ContainsKey( "success" ) )
			{
				bool.TryParse( response["success"].ToString(), out callbackSuccess );
			}

			if ( !callbackSuccess || !response.Contains( "data" ) )
			{
				databaseCallback( false, null, values );
				return;
			}

			var returnData = response["data"] as Hashtable;
			if ( returnData == null || !returnData.Contains( "challenge_id" ) )
			{
				databaseCallback( false, null, values );
			}
			else
			{
				databaseCallback( true, returnData["challenge_id"], values );
			}
		}

		public override bool UpdateDeviceToken( long facebookId, string deviceToken, string oldDeviceToken, DatabaseCallback databaseCallback, params object[] values )
		{
			// The platform is fixed to "android" for every call.
			var platform = "android";
			UnityEngine.Debug.LogWarning( "Sending token for platform " + platform );
			var args = new Dictionary<string, string>()
			{
				{ "facebook_id", facebookId.ToString( System.Globalization.CultureInfo.InvariantCulture ) },
				{ "device_token", deviceToken },
				{ "platform", platform },
				{ "old_token", oldDeviceToken }
			};

			return this._server.GetRequest( "other/update_device_token", args, DefaultServerCallback, databaseCallback, values );
		}

		public override bool UpdateRank( long facebookId, int totalStars, DatabaseWithResponse databaseCallback, params object[] values )
		{
			var args = new Dictionary<string, string>()
			{
				{ "facebook_id", facebookId.ToString( System.Globalization.CultureInfo.InvariantCulture ) },
				{ "new_stars", totalStars.ToString( System.Globalization.CultureInfo.InvariantCulture ) }
			};

			return this._server.GetRequest( "rank/update_rank", args, ( suc, resp, vals ) => this.CallbackRankUpdate( suc, resp, databaseCallback, vals ), values );
		}

		/// <summary>
		/// Shared by UpdateRank and GetRank; both replies must carry data.stars to be reported as
		/// success.
		/// </summary>
		private void CallbackRankUpdate( bool success, Hashtable response, DatabaseWithResponse databaseCallback, params object[] values )
		{
			if ( databaseCallback == null )
			{
				return;
			}

			var callbackSuccess = false;
			if ( success && response != null && response.ContainsKey( "success" ) )
			{
				bool.TryParse( response["success"].ToString(), out callbackSuccess );
			}

			if ( !callbackSuccess || !response.Contains( "data" ) )
			{
				databaseCallback( false, null, values );
				return;
			}

			var data = response["data"] as Hashtable;
			if ( data == null || !data.ContainsKey( "stars" ) )
			{
				databaseCallback( false, null, values );
				return;
			}

			databaseCallback( true, data["stars"], values );
		}

		public override bool GetRank( long facebookId, DatabaseWithResponse databaseCallback, params object[] values )
		{
			var args = new Dictionary<string, string>()
			{
				{ "facebook_id", facebookId.ToString( System.Globalization.CultureInfo.InvariantCulture ) }
			};

			return this._server.GetRequest( "rank/get_rank", args, ( suc, resp, vals ) => this.CallbackRankUpdate( suc, resp, databaseCallback, vals ), values );
		}

		/// <summary>
		/// Coroutine that zips on a worker thread while yielding once per frame until the thread
		/// ends, then starts the upload. Nothing is sent unless the returned enumerator is
		/// iterated, for example by a coroutine runner.
		/// </summary>
		public override System.Collections.IEnumerator UpdateMultiplayerGhost( long facebookId, string levelName, int score, float time, Hashtable ghostData, DatabaseCallback databaseCallback, params object[] values )
		{
			var fileName = System.DateTime.Now.ToString( "yyyyMMddHHmmssfffff" );
			var jsonGhost = Extensions.StringExtensions.RemoveWhiteSpaces( IO.MiniJSON.JsonEncode( ghostData ) );

			// Input and output pass through static SharpZipWrapper fields, so one zip must finish
			// before another call sets them.
			SharpZipWrapper.Content = System.Text.Encoding.Unicode.GetBytes( jsonGhost );
			SharpZipWrapper.EntryName = "ghost";

			var t = new System.Threading.Thread( SharpZipWrapper.CreateZipForThread );
			t.Start();
			while ( t.IsAlive )
			{
				yield return null;
			}

			var zippedContents = SharpZipWrapper.Result;

			var fileUploadArguments = new Net.Server.FileUploadArguments()
			{
				ArgumentName = "ghost_file",
				Contents = zippedContents,
				ServerFileName = fileName + ".ghost",
				MimeType = "text/plain"
			};

			// The seven trailing arguments come back to MultiplayerGhostUploaded as values[0..6],
			// in this order.
			this._server.UploadRequest( "multiplayer/ghost_upload", null, fileUploadArguments, this.MultiplayerGhostUploaded, databaseCallback, facebookId, levelName, score, time, fileName, values );
		}

		/// <summary>
		/// Only transport success is checked before the ghost is recorded; the upload reply's own
		/// "success" flag is not read.
		/// </summary>
		private void MultiplayerGhostUploaded( bool success, Hashtable response, params object[] values )
		{
			var databaseCallback = ( DatabaseCallback )values[0];
			if ( !success )
			{
				if ( databaseCallback != null )
				{
					// values[6] is the caller's original values array.
					databaseCallback( false, values[6] as object[] );
				}

				return;
			}

			var facebookId = ( long )values[1];
			var levelName = ( string )values[2];
			var score = ( int )values[3];
			var time = ( float )values[4];
			var ghostFile = ( string )values[5];

			// database access
			Dictionary<string, string> parameters = new Dictionary<string, string>()
			{
				{ "facebook_id", facebookId.ToString( System.Globalization.CultureInfo.InvariantCulture ) },
				{ "level_name", levelName },
				{ "score", score.ToString( System.Globalization.CultureInfo.InvariantCulture ) },
				{ "time", time.ToString( System.Globalization.CultureInfo.InvariantCulture ) },
				{ "ghost_file", ghostFile }
			};

			// Passing databaseCallback and values[6] puts the callback at index 0 and the caller's
			// values at index 1, as DefaultServerCallback expects.
			this._server.GetRequest( "multiplayer/update_ghost", parameters, DefaultServerCallback, databaseCallback, values[6] );
		}

		/// <summary>
		/// A null or empty friend list is sent as an empty string; otherwise the ids are joined
		/// with ';'.
		/// </summary>
		public override bool GetBestGhostMatch( long facebookId, List<long> facebookFriends, string levelName, int score, float time, DatabaseWithResponse databaseCallback, params object[] values )
		{
			var fbFriends = string.Empty;
			if ( facebookFriends != null && facebookFriends.Count > 0 )
			{
				fbFriends = string.Join( ";", System.Linq.Enumerable.ToArray( System.Linq.Enumerable.Select( facebookFriends, id => id.ToString( System.Globalization.CultureInfo.InvariantCulture ) ) ) );
			}

			var parameters = new Dictionary<string, string>()
			{
				{ "facebook_id", facebookId.ToString( System.Globalization.CultureInfo.InvariantCulture ) },
				{ "level_name", levelName },
				{ "facebook_friends", fbFriends },
				{ "score", score.ToString( System.Globalization.CultureInfo.InvariantCulture ) },
				{ "time", time.ToString( System.Globalization.CultureInfo.InvariantCulture ) }
			};

			return this._server.GetRequest( "multiplayer/get_best_ghost", parameters, ( suc, resp, vals ) => this.CallbackGetBestGhostMatch( suc, resp, databaseCallback, vals ), values );
		}

		/// <summary>
		/// Passes the whole data Hashtable on rather than a single field.
		/// </summary>
		private void CallbackGetBestGhostMatch( bool success, Hashtable response, DatabaseWithResponse databaseCallback, params object[] values )
		{
			if ( databaseCallback == null )
			{
				return;
			}

			var callbackSuccess = false;
			if ( success && response != null && response.ContainsKey( "success" ) )
			{
				bool.TryParse( response["success"].ToString(), out callbackSuccess );
			}

			if ( !callbackSuccess || !response.Contains( "data" ) )
			{
				databaseCallback( false, null, values );
				return;
			}

			var data = response["data"] as Hashtable;
			if ( data == null )
			{
				databaseCallback( false, null, values );
				return;
			}

			databaseCallback( true, data, values );
		}

		/// <summary>
		/// Receivers follow the same rule as GetBestGhostMatch: empty string for no friends,
		/// otherwise ';'-joined ids.
		/// </summary>
		public override bool SendPushNNotification( string message, List<long> facebookFriends, DatabaseCallback databaseCallback, params object[] values )
		{
			var fbFriends = string.Empty;
			if ( facebookFriends != null && facebookFriends.Count > 0 )
			{
				fbFriends = string.Join( ";", System.Linq.Enumerable.ToArray( System.Linq.Enumerable.Select( facebookFriends, id => id.ToString( System.Globalization.CultureInfo.InvariantCulture ) ) ) );
			}

			var pars = new Dictionary<string, string>()
			{
				{ "message", message },
				{ "receivers", fbFriends }
			};
			return this._server.GetRequest( "other/send_notification", pars, DefaultServerCallback, databaseCallback, values );
		}

		public override bool CheckVersion( string version, DatabaseWithResponse databaseCallback, params object[] values )
		{
			var args = new Dictionary<string, string>()
			{
				{ "version", version }
			};

			return this._server.GetRequest( "other/check_version", args, ( suc, resp, vals ) => this.CallbackVersionCheck( suc, resp, databaseCallback, vals ), values );
		}

		/// <summary>
		/// Success needs a data Hashtable with "version", and only that value is passed on.
		/// </summary>
		private void CallbackVersionCheck( bool success, Hashtable response, DatabaseWithResponse databaseCallback, params object[] values )
		{
			if ( databaseCallback == null )
			{
				return;
			}

			var callbackSuccess = false;
			if ( success && response != null && response.ContainsKey( "success" ) )
			{
				bool.TryParse( response["success"].ToString(), out callbackSuccess );
			}

			if ( !callbackSuccess || !response.Contains( "data" ) )
			{
				databaseCallback( false, null, values );
				return;
			}

			var data = response["data"] as Hashtable;
			if ( data == null || !data.ContainsKey( "version" ) )
			{
				databaseCallback( false, null, values );
				return;
			}

			databaseCallback( true, data["version"], values );
		}

		public override bool GetVariable( string variableName, DatabaseWithResponse databaseCallback, params object[] values )
		{
			var args = new Dictionary<string, string>()
			{
				{ "var_name", variableName }
			};

			return this._server.GetRequest( "variables/get_variable", args, ( suc, resp, vals ) => this.CallbackVariable( suc, resp, databaseCallback, vals ), values );
		}

		/// <summary>
		/// Success needs a data Hashtable with "value", and only that value is passed on.
		/// </summary>
		private void CallbackVariable( bool success, Hashtable response, DatabaseWithResponse databaseCallback, params object[] values )
		{
			if ( databaseCallback == null )
			{
				return;
			}

			var callbackSuccess = false;
			if ( success && response != null && response.ContainsKey( "success" ) )
			{
				bool.TryParse( response["success"].ToString(), out callbackSuccess );
			}

			if ( !callbackSuccess || !response.Contains( "data" ) )
			{
				databaseCallback( false, null, values );
				return;
			}

			var data = response["data"] as Hashtable;
			if ( data == null || !data.ContainsKey( "value" ) )
			{
				databaseCallback( false, null, values );
				return;
			}

			databaseCallback( true, data["value"], values );
		}

		/// <summary>
		/// Releases the server only once and only when called for disposal; the base class runs in
		/// every case.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( !this.IsDisposed && disposing )
			{
				this._server.Dispose();
				this._server = null;
			}

			base.Dispose( disposing );
		}

		/// <summary>
		/// Expects values shaped as [DatabaseCallback, caller's object[] values], which each caller
		/// here builds. One value or fewer means nothing is reported.
		/// </summary>
		private static void DefaultServerCallback( bool success, Hashtable response, params object[] values )
		{
			if ( values.Length <= 1 )
			{
				return;
			}

			var dbCall = values[0] as DatabaseCallback;
			var callbackValues = values[1] as object[];
			// status stays false unless the transport succeeded and the reply's "success" parses
			// as true.
			bool status = false;
			if ( success && response != null && response.ContainsKey( "success" ) )
			{
				bool.TryParse( response["success"].ToString(), out status );
			}

			if ( dbCall != null )
			{
				dbCall( status, callbackValues );
			}
		}

	}
}
