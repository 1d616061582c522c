/*
 * Keeps one level's saved progress: its unlock state, best-run records and running totals for
 * score, time, rewinds, crashes and coins, plus a star count. The Hashtable constructor parses a
 * save-data table, and GetHashtable writes the same keys back, so an instance round-trips through
 * that table. Values change only through the public record methods. Their private setters raise
 * LevelChangedEvent once per assignment, so a listener gets one notification per changed property.
 * Dispose drops all listeners.
 */
using System;
using System.Collections;

namespace FennoRo.GamePlay {
	public class LevelInfo : IDisposable {
		private int _totalScore;
		private float _totalTime;
		private int _totalUsedRewinds;
		private int _totalCrashes;
		private int _totalCoins;
		private int _stars;

		private bool _isDisposed;

		/// <summary>
		/// -1 marks a record that has never been set; the Best* comparisons below treat any
		/// negative value as empty, and HasBeenCompleted needs a positive HighScore.
		/// </summary>
		private int _highScore = -1;
		private float _bestTime = -1;
		private int _bestRewindRun = -1;
		private int _bestCrashRun = -1;
		private int _bestCoinRun = -1;

		public event LevelChangedHandler LevelChangedEvent;

		/// <summary>
		/// A level created without save data starts locked; only Unlock changes that.
		/// </summary>
		public LevelInfo() {
			IsUnlocked = false;
		}

		/// <summary>
		/// Each key is read through ToString and TryParse, so a missing or unparseable entry leaves
		/// the field at its default (0 for totals, -1 for records). The setters raise
		/// LevelChangedEvent here too, but no handler can be attached yet during construction.
		/// </summary>
		public LevelInfo( Hashtable table ) {
			bool isUnlocked;

			// A missing is_unlocked key counts as unlocked, while a present but unparseable value
			// leaves the level locked.
			if( table.ContainsKey( "is_unlocked" ) ) {
				if( bool.TryParse( table[ "is_unlocked" ].ToString(), out isUnlocked ) ) {
					IsUnlocked = isUnlocked;
				}
			}
			else {
				IsUnlocked = true;
			}

			int highScore;

			if( table.ContainsKey( "high_score" ) && int.TryParse( table[ "high_score" ].ToString(), out highScore ) ) {
				HighScore = highScore;
			}

			int totalScore;

			if( table.ContainsKey( "total_score" ) && int.TryParse( table[ "total_score" ].ToString(), out totalScore ) ) {
				TotalScore = totalScore;
			}

			float bestTime;

			if( table.ContainsKey( "best_time" ) && float.TryParse( table[ "best_time" ].ToString(), out bestTime ) ) {
				BestTime = bestTime;
			}

			float totalTime;

			if( table.ContainsKey( "total_time" ) && float.TryParse( table[ "total_time" ].ToString(), out totalTime ) ) {
				TotalTime = totalTime;
			}

			int bestRewindRun;

			if( table.ContainsKey( "best_rewind_run" ) && int.TryParse( table[ "best_rewind_run" ].ToString(), out bestRewindRun ) ) {
				BestRewindRun = bestRewindRun;
			}

			int totalUsedRewinds;

			if( table.ContainsKey( "total_rewinds" ) && int.TryParse( table[ "total_rewinds" ].ToString(), out totalUsedRewinds ) ) {
				TotalUsedRewinds = totalUsedRewinds;
			}

			int bestCrashRun;

			if( table.ContainsKey( "best_crash_run" ) && int.TryParse( table[ "best_crash_run" ].ToString(), out bestCrashRun ) ) {
				BestCrashRun = bestCrashRun;
			}

			int totalCrashes;

			if( table.ContainsKey( "total_crashes" ) && int.TryParse( table[ "total_crashes" ].ToString(), out totalCrashes ) ) {
				TotalCrashes = totalCrashes;
			}

			int bestCoinRun;

			if( table.ContainsKey( "best_coin_run" ) && int.TryParse( table[ "best_coin_run" ].ToString(), out bestCoinRun ) ) {
				BestCoinRun = bestCoinRun;
			}

			int totalCoin;

			if( table.ContainsKey( "total_coins" ) && int.TryParse( table[ "total_coins" ].ToString(), out totalCoin ) ) {
				TotalCoins = totalCoin;
			}

			int stars;

			if( table.ContainsKey( "stars" ) && int.TryParse( table["stars"].ToString(), out stars ) ) {
				Stars = stars;
			}
		}

		public bool IsUnlocked { get; private set; }

		/// <summary>
		/// A high score of 0 does not count as completion, and the -1 default never does.
		/// </summary>
		public bool HasBeenCompleted { get { return HighScore > 0; } }

		public int HighScore {
			get { return _highScore; }
			private set {
				_highScore = value;

				OnLevelChangedEvent( new LevelChangedEventArgs() );
			}
		}

		public int TotalScore {
			get { return _totalScore; }
			private set {
				_totalScore = value;

				OnLevelChangedEvent( new LevelChangedEventArgs() );
			}
		}

		public float BestTime {
			get { return _bestTime; }
			private set {
				_bestTime = value;

				OnLevelChangedEvent( new LevelChangedEventArgs() );
			}
		}

		public float TotalTime {
			get { return _totalTime; }
			private set {
				_totalTime = value;

				OnLevelChangedEvent( new LevelChangedEventArgs() );
			}
		}

		public int BestRewindRun {
			get { return _bestRewindRun; }
			private set {
				_bestRewindRun = value;

				OnLevelChangedEvent( new LevelChangedEventArgs() );
			}
		}

		public int TotalUsedRewinds {
			get { return _totalUsedRewinds; }
			private set {
				_totalUsedRewinds = value;

				OnLevelChangedEvent( new LevelChangedEventArgs() );
			}
		}

		public int BestCrashRun {
			get { return _bestCrashRun; }
			private set {
				_bestCrashRun = value;

				OnLevelChangedEvent( new LevelChangedEventArgs() );
			}
		}

		public int TotalCrashes {
			get { return _totalCrashes; }
			private set {
				_totalCrashes = value;

				OnLevelChangedEvent( new LevelChangedEventArgs() );
			}
		}

		public int BestCoinRun {
			get { return _bestCoinRun; }
			private set {
				_bestCoinRun = value;

				OnLevelChangedEvent( new LevelChangedEventArgs() );
			}
		}

		public int TotalCoins {
			get { return _totalCoins; }
			private set {
				_totalCoins = value;

				OnLevelChangedEvent( new LevelChangedEventArgs() );
			}
		}

		public int Stars {
			get { return _stars; }
			private set {
				_stars = value;

				OnLevelChangedEvent( new LevelChangedEventArgs() );
			}
		}

		/// <summary>
		/// Copying the delegate to a local first means a handler removed between the null check and
		/// the call cannot lead to invoking null.
		/// </summary>
		private void OnLevelChangedEvent( LevelChangedEventArgs eventargs ) {
			LevelChangedHandler handler = LevelChangedEvent;

			if( handler != null )
				handler( this, eventargs );
		}

		~LevelInfo() {
			Dispose( false );
		}

		/// <summary>
		/// Only an explicit Dispose clears the subscribers; the finalizer path just marks the
		/// object disposed.
		/// </summary>
		private void Dispose( bool disposing ) {
			if( !_isDisposed && disposing ) {
				LevelChangedEvent = null;
			}

			_isDisposed = true;
		}

		public void Dispose() {
			Dispose( true );

			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// Keys match those read by the Hashtable constructor; the level name is not part of this
		/// table.
		/// </summary>
		public Hashtable GetHashtable() {
			return new Hashtable {
				{ "is_unlocked", IsUnlocked },
				{ "high_score", HighScore },
				{ "total_score", TotalScore },
				{ "best_time", BestTime },
				{ "total_time", TotalTime },
				{ "best_rewind_run", BestRewindRun },
				{ "total_rewinds", TotalUsedRewinds },
				{ "best_crash_run", BestCrashRun },
				{ "total_crashes", TotalCrashes },
				{ "best_coin_run", BestCoinRun },
				{ "total_coins", TotalCoins },
				{ "stars", Stars }
			};
		}

		/// <summary>
		/// The IsUnlocked setter raises no event, so unlocking alone sends no LevelChangedEvent.
		/// </summary>
		public void Unlock() {
			IsUnlocked = true;
		}

		/// <summary>
		/// HighScore changes only on a strictly larger score, but TotalScore grows on every call,
		/// so one call can raise LevelChangedEvent twice. Example: with HighScore 100, AddScore(80)
		/// keeps 100 and adds 80 to TotalScore.
		/// </summary>
		public void AddScore( int score ) {
			if( HighScore < score ) {
				HighScore = score;
			}

			TotalScore += score;
		}

		/// <summary>
		/// Unlike AddScore, TotalScore grows only by the improvement over the old high score, with
		/// the -1 default counted as 0. Example: from -1, score 50 adds 50; a later 70 adds 20.
		/// Stars are offered only when the score improves, and SetStars keeps the larger count.
		/// </summary>
		public void SetHighscore( int score, int stars ) {
			if( HighScore < score ) {
				TotalScore += score - Math.Max( HighScore, 0 );

				HighScore = score;

				SetStars( stars );
			}
		}

		/// <summary>
		/// Lower times are better; a negative BestTime means none is recorded, so the first time
		/// always becomes the best.
		/// </summary>
		public void AddTime( float time ) {
			if( BestTime > time || BestTime < 0 ) {
				BestTime = time;
			}

			TotalTime += time;
		}

		public void Crashed() {
			TotalCrashes++;
		}

		public void Rewinded() {
			TotalUsedRewinds++;
		}

		/// <summary>
		/// Fewer rewinds make the better record, and a negative value means unset; BestCrash
		/// follows the same rule.
		/// </summary>
		public void BestRewind( int rewinds ) {
			if( BestRewindRun > rewinds || BestRewindRun < 0 ) {
				BestRewindRun = rewinds;
			}
		}

		public void BestCrash( int crashes ) {
			if( BestCrashRun > crashes || BestCrashRun < 0 ) {
				BestCrashRun = crashes;
			}
		}

		/// <summary>
		/// Unlike the rewind and crash records, more coins make the better record here.
		/// </summary>
		public void AddCoins( int coins ) {
			if( BestCoinRun < coins || BestCoinRun < 0 ) {
				BestCoinRun = coins;
			}

			TotalCoins += coins;
		}

		public void SetStars( int stars ) {
			if( Stars < stars ) {
				Stars = stars;
			}
		}

		public delegate void LevelChangedHandler( LevelInfo levelInfo, LevelChangedEventArgs eventArgs );
	}
}
