using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalviTra.Library.Extensions;

namespace FennoRo.Network
{
	/// <summary>
	/// Achievement manager.
	/// Handles interaction with the Achievements API.
	/// </summary>
	public class AchievementManager
	{
		/// <summary>
		/// The achievements loaded handler. Gets triggered whenever the achievements loading process has finished.
		/// </summary>
		/// <param name="manager">Managers.</param>
		/// <param name="eventArgs">Event arguments.</param>
		public delegate void AchievementsLoadedHandler (AchievementManager manager, AchievementsLoadedArgs eventArgs);

		/// <summary>
		/// The achievement handler. Gets triggered when an achievement gets updated by the server.
		/// </summary>
		/// <param name="manager">Manager.</param>
		/// <param name="eventArgs">Event arguments.</param>
		public delegate void AchievementHandler (AchievementManager manager, AchievementArgs eventArgs);

		#region Fields

		/// <summary>
		/// The Network parent.
		/// </summary>
		private readonly NetworkManager _networkParent;

		/// <summary>
		/// The achievements.
		/// </summary>
		private List<Achievement> _achievements;

		/// <summary>
		/// Holds unlock and progress requests made before the first load finishes; each entry keeps
		/// its callback and parameters for replay.
		/// </summary>
		private readonly Queue<AchievementQueue> _achievementQueue = new Queue<AchievementQueue> ();

		#endregion

		public AchievementManager (NetworkManager parent)
		{
			_networkParent = parent;
			// Starts out of sync until the first successful load.
			Status = Status.OutOfSync;
		}

		#region Events

		/// <summary>
		/// Occurs when all achievements are fetched and loaded.
		/// </summary>
		public event AchievementsLoadedHandler AchievementsLoadedEvent;

		private void OnAchievementsLoadedEvent (AchievementsLoadedArgs eventargs)
		{
			// Copies the delegate before the null check, so a subscriber removed at the same
			// moment cannot cause a null call.
			AchievementsLoadedHandler handler = AchievementsLoadedEvent;
			if (handler != null)
			{
				handler (this, eventargs);
			}
		}

		/// <summary>
		/// Occurs when an achievement gets unlocked (or is already).
		/// </summary>
		public event AchievementHandler AchievementUnlockedEvent;

		private void OnAchievementUnlockedEvent (AchievementArgs eventargs)
		{
			AchievementHandler handler = AchievementUnlockedEvent;
			if (handler != null)
			{
				handler (this, eventargs);
			}
		}

		/// <summary>
		/// Occurs when an achievement gets updated.
		/// </summary>
		public event AchievementHandler AchievementUpdatedEvent;

		private void OnAchievementUpdatedEvent (AchievementArgs eventargs)
		{
			AchievementHandler handler = AchievementUpdatedEvent;
			if (handler != null)
			{
				handler (this, eventargs);
			}
		}

		#endregion

		#region Load

		/// <summary>
		/// Gets the achievements.
		/// </summary>
		/// <value>The achievements.</value>
		public ReadOnlyCollection<IAchievement> Achievements
		{
			get
			{
				// Throws if read before the first successful load, because the list is still null.
				return new ReadOnlyCollection<IAchievement> (_achievements.Select (a => a as IAchievement).ToList ());
			}
		}

		/// <summary>
		/// Gets the completed achievements.
		/// </summary>
		/// <value>The completed achievements.</value>
		public ReadOnlyCollection<IAchievement> CompletedAchievements
		{
			get
			{
				return new ReadOnlyCollection<IAchievement> (_achievements.Where (achievement => achievement.IsCompleted).Select (a => a as IAchievement).ToList ());
			}
		}

		/// <summary>
		/// Gets the uncompleted achievements.
		/// </summary>
		/// <value>The uncompleted achievements.</value>
		public ReadOnlyCollection<IAchievement> UncompletedAchievements
		{
			get
			{
				return new ReadOnlyCollection<IAchievement> (_achievements.Where (achievement => !achievement.IsCompleted).Select (a => a as IAchievement).ToList ());
			}
		}

		/// <summary>
		/// Gets the total score.
		/// </summary>
		/// <value>The total score.</value>
		public int TotalScore
		{
			get
			{
				// Sums points over every achievement, locked or not; also needs the list to be
				// loaded.
				return _achievements.Sum (achievement => achievement.Points);
			}
		}

		/// <summary>
		/// Gets the total completed score.
		/// </summary>
		/// <value>The total completed score.</value>
		public int TotalCompletedScore
		{
			get
			{
                return _achievements.Where(achievement => achievement.IsCompleted).Sum(achievement => achievement.Points);
			}
		}

		/// <summary>
		/// Gets the achievement count.
		/// </summary>
		/// <value>The achievement count.</value>
		public int AchievementCount
		{
			get
			{
				// Guards against null, so this is safe to read before loading finishes and returns
				// 0.
				return _achievements == null ? 0 : _achievements.Count;
			}
		}

		/// <summary>
		/// Gets the completed achievement count.
		/// </summary>
		/// <value>The completed achievement count.</value>
		public int CompletedAchievementCount
		{
			get
			{
				return _achievements == null ? 0 : _achievements.Count (achievement => achievement.IsCompleted);
			}
		}

	    /// <summary>
	    /// Gets or sets the status.
	    /// </summary>
	    public Status Status { get; private set; }

        /// <summary>
        /// Initializes the achievement manager.
        /// </summary>
        public void Initialize ()
		{
            LoadAllAchievements();
		}

        /// <summary>
        /// Each call replaces the whole list when the callback arrives.
        /// </summary>
        private void LoadAllAchievements()
        {
            _networkParent.SocialCenter.GetAllAchievements (GetAllAchievementsCallback);
        }

		private void GetAllAchievementsCallback (List<Achievement> achievements, Error error)
		{
			if (error != Error.None)
			{
                // A failed load still raises the loaded event, with Success false, so listeners
                // are not left waiting.
                Status = Network.Status.LoadFailed;
                OnAchievementsLoadedEvent (new AchievementsLoadedArgs (false));
                return;
			}

			// The list is replaced wholesale; any references taken from the old list are not
			// refreshed.
			_achievements = achievements;
			Status = Status.Remove (Network.Status.OutOfSync);
            OnAchievementsLoadedEvent (new AchievementsLoadedArgs (true));


            ReplayNextQueued ();
        }

        /// <summary>
        /// Only one queued request is replayed per load. Its post triggers another reload,
        /// whose callback then dequeues the next one; if it ends with an error, the next one is
        /// replayed at once, so the queue drains in order.
        /// </summary>
        private void ReplayNextQueued ()
        {
            if (_achievementQueue.Count == 0)
                return;

            AchievementQueue achievement = _achievementQueue.Dequeue ();
            Action<Error, object[]> callback = achievement.Callback;
            // Every queued item is replayed as a progress update; an unlock is queued with
            // progress 1, which gives the same result.
            UpdateAchievement (achievement.AchievementId, achievement.Progress, (error, p) =>
            {
                if (callback != null)
                    callback (error, p);

                if (error != Error.None)
                    ReplayNextQueued ();
            }, achievement.Params);
        }

        #endregion

        #region Update

        /// <summary>
        /// Unlocks the achievement.
        /// The achievements are lazy-loaded. If the achievement does not exist it will gets loaded from the server and then updated.
        /// </summary>
        /// <param name="achievementId">Achievement identifier.</param>
        /// <param name="callback">Callback.</param>
        /// <param name="param">Parameter.</param>
        public void UnlockAchievement (string achievementId, Action<Error, object[]> callback = null, params object[] param)
		{
            // Before the first load the request is only queued; the callback fires later, when the
            // queue is replayed.
            if (_achievements == null)
            {
                _achievementQueue.Enqueue (new AchievementQueue (achievementId, callback, 1f, param));
                return;
            }

            // Calls back with IdNotFound and returns null when the identifier is unknown.
            Achievement achievement = DoesAchievementExist (achievementId, callback, param);

		    if (achievement == null)
		        return;

            // An already completed achievement is reported as PostFailed instead of being posted
            // again.
            if (achievement.IsCompleted)
            {
                if (callback != null)
                    callback (Error.PostFailed, param);
                return;
            }

            _networkParent.SocialCenter.UnlockAchievement (achievementId, (error) => AchievementUnlockedCallback (error, callback, achievementId, param));
		}

        /// <summary>
        /// The caller's callback runs first, before the events and before the reload.
        /// </summary>
        private void AchievementUnlockedCallback (Error error, Action<Error, object[]> callback, string achievementId, params object[] param)
        {
            if (callback != null)
                callback (error, param);

            if (error != Error.None)
                return;

            // The achievement is taken from the list as loaded before the unlock, so its state may
            // not yet show the unlock.
            Achievement achievement = _achievements.FirstOrDefault (a => a.AchievementId == achievementId);

            if (achievement != null)
                OnAchievementUnlockedEvent (new AchievementArgs (achievement));

            // Marks the data stale and reloads, so local state picks up the server change.
            Status = Status.Add (Network.Status.OutOfSync);
            LoadAllAchievements();
        }

        /// <summary>
        /// Updates the achievement.
        /// The achievements are lazy-loaded. If the achievement does not exist it will gets loaded from the server and then updated.
        /// </summary>
        /// <param name="achievementId">Achievement identifier.</param>
        /// <param name="progress">Progress.</param>
        /// <param name="callback">Callback.</param>
        /// <param name="param">Parameter.</param>
        public void UpdateAchievement (string achievementId, float progress, Action<Error, object[]> callback, params object[] param)
        {
            if (_achievements == null)
            {
                _achievementQueue.Enqueue (new AchievementQueue (achievementId, callback, progress, param));
                return;
            }

            Achievement achievement = DoesAchievementExist(achievementId, callback, param);

		    if (achievement == null)
		        return;

		    // Progress is never allowed to go down; a lower value is refused with PostFailed. An
		    // equal value is still posted.
		    if (achievement.Progress > progress)
            {
                if (callback != null)
                    callback (Error.PostFailed, param);
                return;
            }

            _networkParent.SocialCenter.PostAchievementProgress(achievementId, progress, (error) => AchievementUpdatedCallback (error, callback, achievementId, param));
		}

        /// <summary>
        /// Unlike the other entry points, this does not queue; it reads the list directly, so
        /// calling it before loading finishes will fail.
        /// </summary>
        public void AddAchievementProgress (string achievementId, float progress, Action<Error, object[]> callback, params object[] param)
        {
            Achievement achievement = DoesAchievementExist(achievementId, callback, param);

            if (achievement == null)
                return;

            // Adds to the current local progress. For example, 0.5 plus 0.25 posts 0.75.
            _networkParent.SocialCenter.PostAchievementProgress(achievementId, achievement.Progress + progress, (error) => AchievementUpdatedCallback(error, callback, achievementId, param));
        }

        private void AchievementUpdatedCallback (Error error, Action<Error, object[]> callback, string achievementId, params object[] param)
        {
            if (callback != null)
                callback (error, param);

            if (error != Error.None)
                return;

            Achievement achievement = _achievements.FirstOrDefault (a => a.AchievementId == achievementId);
            // Raised even if the achievement was not found, in which case the arguments carry
            // null.
            OnAchievementUpdatedEvent (new AchievementArgs (achievement));

            Status = Status.Add (Network.Status.OutOfSync);
            LoadAllAchievements();
		}

        #endregion

        /// <summary>
        /// Returns the achievement or null; on null it has already notified the callback with
        /// IdNotFound.
        /// </summary>
        private Achievement DoesAchievementExist (string achievementId, Action<Error, object[]> callback, params object[] param)
        {
            Achievement achievement = _achievements.FirstOrDefault (a => a.AchievementId == achievementId);

            if (achievement != null)
                return achievement;

            if (callback != null)
                callback (Error.IdNotFound, param);

            return null;
        }

        #region Queue

        /// <summary>
        /// A pending request; Progress is 1 for unlocks.
        /// </summary>
        private class AchievementQueue
        {

            public AchievementQueue (string id, Action<Error, object[]> callback, float progress, params object[] param)
            {
                AchievementId = id;
                Callback = callback;
                Progress = progress;
                Params = param;
            }


            public string AchievementId { get; private set; }

            public Action<Error, object[]> Callback { get; private set; }

            public float Progress { get; private set; }

            public object[] Params { get; private set; }
        }

        #endregion
    }
}
