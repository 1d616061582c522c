namespace FennoRo.Network
{
    /// <summary>
    /// Time challenge.
    /// </summary>
    /// <seealso cref="FennoRo.Network.Challenge" />
    public class TimeChallenge : Challenge
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeChallenge"/> class.
        /// </summary>
        public TimeChallenge ()
        {
            // Uses the same "level/value" layout as score challenges.
            ChallengeType = ChallengeType.TimeAttack;
            ChallengeValue = "none/0";
        }

        #endregion

        #region Interface

        /// <summary>
        /// Gets or sets the name of the level.
        /// </summary>
        /// <value>The name of the level.</value>
        public string LevelName
        {
            get
            {
                return ChallengeValue.Split (new[] { '/' })[0];
            }
            set
            {
                ChallengeValue = string.Format ("{0}/{1}", value, Time);
            }
        }

        /// <summary>
        /// Gets or sets the time.
        /// </summary>
        /// <value>The time.</value>
        public float Time
        {
            get
            {
                // Parsed with the current culture, so a decimal comma in some locales changes how
                // the value is read.
                return float.Parse (ChallengeValue.Split (new[] { '/' })[1]);
            }
            set
            {
                // Formatted with the current culture, matching the parse above.
                ChallengeValue = string.Format ("{0}/{1}", LevelName, value);
            }
        }

        /// <summary>
        /// Complete the specified challenge, resulting in the input user to win or lose the challenge.
        /// </summary>
        /// <param name="userId">User identifier.</param>
        /// <param name="challengeValue">Challenge value.</param>
        /// <returns>True if the input user wins; false if the input user loses.</returns>
        public override bool Complete (long userId, string challengeValue)
        {
            Status = ChallengeStatus.Completed;

            var timeValue = float.Parse (challengeValue.Split (new[] { '/' })[1]);
            
            if (userId == ChallengeStarterId)
            {
                // Lower incoming time wins. For example, stored 30.5 against incoming 28 wins.
                if (Time > timeValue)
                {
                    Winner = ChallengeWinner.Starter;
                    return true;
                }

                Winner = Time < timeValue ? ChallengeWinner.Target : ChallengeWinner.Draw;
                return false;
            }

            // Any id other than the starter is treated as the target.
            if (Time > timeValue)
            {
                Winner = ChallengeWinner.Target;
                return true;
            }

            Winner = Time < timeValue ? ChallengeWinner.Starter : ChallengeWinner.Draw;
            return false;
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Builds the value string.
        /// </summary>
        /// <returns>The value string.</returns>
        /// <param name="levelName">Level name.</param>
        /// <param name="time">Time.</param>
        public static string BuildValueString (string levelName, float time)
        {
            // Produces the same layout as the LevelName and Time setters.
            return string.Format ("{0}/{1}", levelName, time);
        }


        /// <summary>
        /// Creates a new time challenge.
        /// </summary>
        /// <returns>The time challenge.</returns>
        /// <param name="levelName">Level name.</param>
        /// <param name="time">Time.</param>
        /// <param name="recieverId">Identifier.</param>
        public static TimeChallenge CreateTimeChallenge (string levelName, float time, long recieverId)
        {
            return new TimeChallenge
            {
                ChallengeValue = string.Format("{0}/{1}", levelName, time),
                ChallengeTargetId = recieverId
            };
        }

        #endregion
    }
}
