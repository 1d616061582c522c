/*
 * Owns the player's saved progress and keeps it in one JSON file under the local data path.
 * Loading fills a LevelInfo per level name, along with the star total, active missions, deleted
 * challenge ids and invited friends; it hands the non-level parts to RankManager, MissionManager
 * and the ChallengeManager. After that, each LevelInfo change, new mission selection, newly
 * created level entry or new invited friend rewrites the whole file through SaveStatistics. The
 * _isLoading flag stops level change notifications from saving mid-load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using RalviTra.Library.Assets;
using RalviTra.Library.IO;
using FennoRo.Network;

namespace FennoRo.GamePlay {
	public class Statistics : IDisposable {
		private bool _isLoading;
		private bool _isDisposed;

		private readonly Dictionary<string, LevelInfo> _levelInfo = new Dictionary<string, LevelInfo>();

		private List<long> _invitedFriends = new List<long>();

		public ReadOnlyCollection<long> InvitedFriends { get { return _invitedFriends.AsReadOnly(); } }

		const string JSONFilePath = "/SaveData/Statistics.json";

		/// <summary>
		/// Loading happens before subscribing to NewMissionSelectedEvent, so OnNewMissionSelected
		/// cannot run during this LoadStatistics call.
		/// </summary>
		public Statistics() {
			LoadStatistics();

			MissionManager.Instance.NewMissionSelectedEvent += OnNewMissionSelected;
		}

		~Statistics() {
			Dispose( false );
		}

		/// <summary>
		/// Levels and the mission manager are unhooked only on explicit Dispose; the finalizer path
		/// touches no other objects.
		/// </summary>
		private void Dispose( bool disposing ) {
			if( !_isDisposed && disposing ) {
				foreach( LevelInfo levelInfo in _levelInfo.Values ) {
					levelInfo.LevelChangedEvent -= LevelChangedEvent;
				}

				_levelInfo.Clear();

				MissionManager.Instance.NewMissionSelectedEvent -= OnNewMissionSelected;
			}

			_isDisposed = true;
		}

		public void Dispose() {
			Dispose( true );

			GC.SuppressFinalize( this );
		}

		public void LoadStatistics() {
			_isLoading = true;

			string jsonFilePath = AssetCacheManager.Instance.GetLocalDataPath() + JSONFilePath;

			// With no file yet, the current in-memory state is written out as the first save and
			// the star total starts at 0.
			if( !File.Exists( jsonFilePath ) ) {
				SaveStatistics();
				RankManager.SetTotalStarsFromSave( 0 );
				_isLoading = false;
				return;
			}

			Hashtable saveData = MiniJSON.JsonDecode( File.ReadAllText( jsonFilePath ) ) as Hashtable;

			// Content that does not decode to a JSON object is overwritten with the current state;
			// the star total is left unchanged in this case.
			if( saveData == null ) {
				SaveStatistics();
				_isLoading = false;
				return;
			}

			if( saveData.ContainsKey( "level_infos" ) ) {
				ArrayList levelInfos = saveData["level_infos"] as ArrayList;

				if( levelInfos != null ) {
					// The dictionary is cleared only when level_infos is a list. Entries lacking
					// level_name are skipped, and a repeated name keeps the later entry.
					_levelInfo.Clear();

					// The foreach casts each element to Hashtable, so any other element type
					// throws.
					foreach( Hashtable tableInfo in levelInfos ) {
						if( !tableInfo.ContainsKey( "level_name" ) ) continue;

						_levelInfo[tableInfo["level_name"].ToString()] = new LevelInfo( tableInfo );
						_levelInfo[tableInfo["level_name"].ToString()].LevelChangedEvent += LevelChangedEvent;
					}
				}
			}

			int totalStars;
			if( saveData.ContainsKey( "total_stars" ) && int.TryParse( saveData["total_stars"].ToString(), out totalStars ) ) {
				RankManager.SetTotalStarsFromSave( totalStars );
			}

			if( saveData.ContainsKey( "active_missions" ) ) {
				var active = saveData["active_missions"] as ArrayList;

				if( active != null ) {
					MissionManager.Instance.InitActiveMissions( active, true );
				}
			}

			if( saveData.ContainsKey( "deleted_challenges" ) ) {
				var challenges = saveData["deleted_challenges"] as ArrayList;

				if( challenges != null ) {
					NetworkManager.Instance.ChallengeManager.DeletedChallenges.Clear();

					// Each id goes through int.Parse, so a non-numeric entry throws instead of
					// being skipped.
					foreach( var challengeId in challenges ) {
						NetworkManager.Instance.ChallengeManager.DeletedChallenges.Add( int.Parse( challengeId.ToString() ) );
					}
				}
			}

			// Friends are cleared even when the key is missing, whereas level and challenge data
			// are replaced only when their list is present.
			_invitedFriends.Clear();
			if( saveData.ContainsKey( "invited_friends" ) ) {
				var friends = saveData["invited_friends"] as ArrayList;

				if( friends != null ) {
					foreach( var friend in friends ) {
						_invitedFriends.Add( long.Parse( friend.ToString() ) );
					}
				}
			}

			// Rewriting after a successful load stores the data back in the shape SaveStatistics
			// produces.
			SaveStatistics();
			
			_isLoading = false;
		}

		public void SaveStatistics() {
			var statistics = new Hashtable();

			var levels = new ArrayList();

			foreach( var info in _levelInfo ) {
				var hashtable = info.Value.GetHashtable();
				// level_name is added here because LevelInfo.GetHashtable leaves it out, and
				// LoadStatistics uses it as the dictionary key.
				hashtable.Add( "level_name", info.Key );
				levels.Add( hashtable );
			}

			statistics.Add( "level_infos", levels );

			statistics.Add( "total_stars", RankManager.TotalStars );

			statistics.Add( "active_missions", MissionManager.Instance.ActiveMissionsToArrayList() );

			statistics.Add( "deleted_challenges", NetworkManager.Instance.ChallengeManager.DeletedChallengesToArrayList() );

			statistics.Add( "invited_friends", _invitedFriends.ToArrayList() );

			var filePath = AssetCacheManager.Instance.GetLocalDataPath() + JSONFilePath;

			var directoryPath = Path.GetDirectoryName( filePath );

			// Don't do anything is path is null or empty
			if( String.IsNullOrEmpty( directoryPath ) ) return;

			// Create the directory if needed
			if( !Directory.Exists( directoryPath ) ) {
				Directory.CreateDirectory( directoryPath );
			}

			// A failed write is retried until the check after the sixth failure ends the loop.
			// That allows at most six attempts, and the last exception is dropped silently.
			bool written = false;
			int tries = 0;

			while( !written ) {
				try {
					++tries;
					File.WriteAllText( filePath, MiniJSON.JsonEncode( statistics ) );
					written = true;
				} catch( Exception ) {
					if( tries > 5 ) {
						break;
					}
				}
			}
		}

		/// <summary>
		/// An unknown name gets a new locked LevelInfo, hooked to saving and written out at once;
		/// C01L01 is unlocked on creation. Unlock raises no LevelChangedEvent, so the explicit
		/// SaveStatistics is what persists the new entry.
		/// </summary>
		public LevelInfo GetLevelInfo( string levelName ) {
			if( !_levelInfo.ContainsKey( levelName ) ) {
				_levelInfo[levelName] = new LevelInfo();
				_levelInfo[levelName].LevelChangedEvent += LevelChangedEvent;

				if( levelName == "C01L01" ) {
					_levelInfo[levelName].Unlock();
				}

				SaveStatistics();
			}

			return _levelInfo[levelName];
		}

		/// <summary>
		/// Scans backwards from the last level of the last chapter and returns the first unlocked
		/// name; for example, chapter 2 level 5 formats as C02L05. Each scanned name goes through
		/// GetLevelInfo, so missing levels are created and saved along the way. An empty string
		/// means no level is unlocked.
		/// </summary>
		public string GetLevelNameOfFurtestUnlockedLevel() {
			for( int chapter = GameManager.LevelsPerChapter.Length; chapter > 0; --chapter ) {
				for( int level = GameManager.LevelsPerChapter[chapter - 1]; level > 0; --level ) {
					var levelName = string.Format( "C{0:00}L{1:00}", chapter, level );

					if( GetLevelInfo( levelName ).IsUnlocked ) {
						return levelName;
					}
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// Same backward scan, but it looks for the first level with a positive high score. It also
		/// creates and saves entries for any level it passes.
		/// </summary>
		public string GetLevelNameOfFurtestCompletedLevel() {
			for( int chapter = GameManager.LevelsPerChapter.Length; chapter > 0; --chapter ) {
				for( int level = GameManager.LevelsPerChapter[chapter - 1]; level > 0; --level ) {
					var levelName = string.Format( "C{0:00}L{1:00}", chapter, level );

					if( GetLevelInfo( levelName ).HasBeenCompleted ) {
						return levelName;
					}
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// Notifications arriving while LoadStatistics runs are ignored; otherwise each level
		/// property change rewrites the whole file.
		/// </summary>
		private void LevelChangedEvent( LevelInfo levelInfo, LevelChangedEventArgs eventArgs ) {
			if( _isLoading ) return;

			SaveStatistics();
		}

		private void OnNewMissionSelected( MissionManager sender, NewMissionSelectedEventArgs eventArgs ) {
			SaveStatistics();
		}

		/// <summary>
		/// Returns false and saves nothing for an id already in the list; a new id is saved
		/// immediately.
		/// </summary>
		public bool AddInvitedFriend( long id ) {
			if( _invitedFriends.Contains( id ) ) {
				return false;
			}

			_invitedFriends.Add( id );

			SaveStatistics();

			return true;
		}
	}
}
