using System;

namespace FennoRo.GamePlay
{
    /// <summary>
    /// One active mission: subclasses listen to game events and raise Amount; reaching the target
    /// completes the mission, and claiming pays the reward and makes MissionManager pick the next
    /// one.
    /// </summary>
    public abstract class Mission : IDisposable
    {
        public enum MissionState
        {
            /// <summary>
            /// Counting towards the target.
            /// </summary>
            Active,

            /// <summary>
            /// Target reached, reward not yet paid; listed in MissionManager.CompletedMissions.
            /// </summary>
            Completed,

            /// <summary>
            /// Reward paid; the mission has been replaced.
            /// </summary>
            Claimed
        }

        private int _amount;

        protected Mission(MissionData missionData, int amount)
        {
            MissionData = missionData;
            _amount = amount;
            // A saved mission that had reached its target comes back completed, still to be
            // claimed.
            State = amount >= missionData.TargetAmount ? MissionState.Completed : MissionState.Active;

            GameManager.Instance.LevelLoadedEvent += OnLevelLoaded;
        }

        #region Properties

        public MissionData MissionData { get; private set; }

        public MissionState State { get; private set; }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Progress towards MissionData.TargetAmount. It only changes while the mission is active,
        /// so a completed mission keeps its count until it is claimed.
        /// </summary>
        public int Amount
        {
            get { return _amount; }
            protected set
            {
                if (State != MissionState.Active)
                {
                    return;
                }

                _amount = value;

                if (_amount >= MissionData.TargetAmount)
                {
                    State = MissionState.Completed;
                }
            }
        }

        #endregion

        /// <summary>
        /// Runs for every level that finishes loading while the mission is alive.
        /// </summary>
        protected virtual void OnLevelLoaded(GameManager gameManager, LevelLoadedEventArgs eventArgs)
        {
        }

        /// <summary>
        /// Pays a completed mission's reward (coins or rewinds, and its stars towards the rank) and
        /// replaces it with the next mission. Does nothing for a mission that is not completed.
        /// </summary>
        public void ClaimReward()
        {
            if (State != MissionState.Completed)
            {
                return;
            }

            // Marked first, so coins paid below no longer count for this mission.
            State = MissionState.Claimed;

            switch (MissionData.RewardType)
            {
                case MissionRewardType.Coins:
                    GameManager.Instance.Inventory.AvailableCoins += MissionData.RewardAmount;
                    break;
                case MissionRewardType.Rewinds:
                    GameManager.Instance.Inventory.AvailableRewinds += MissionData.RewardAmount;
                    break;
            }

            // May rank the player up, which MissionPopupView listens for.
            RankManager.TotalStars += MissionData.StarRating;

            MissionManager.Instance.ReplaceMission(this);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Subclasses detach their own handlers when disposing is true and then call this.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed && disposing)
            {
                GameManager.Instance.LevelLoadedEvent -= OnLevelLoaded;
            }

            IsDisposed = true;
        }
    }
}
