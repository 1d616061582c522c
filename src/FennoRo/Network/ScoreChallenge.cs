namespace FennoRo.Network
{
    /// <summary>
    /// Score challenge.
    /// </summary>
    /// <seealso cref="FennoRo.Network.Challenge" />
    public class ScoreChallenge : Challenge
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ScoreChallenge"/> class.
        /// </summary>
        public ScoreChallenge ()
        {
            ChallengeType = ChallengeType.BeatTheScore;
            // Default value is level "none" with score 0.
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
                // Fields are split on '/', so a level name that contains '/' would shift the score
                // field.
                return ChallengeValue.Split (new[] { '/' })[0];
            }
            set
            {
                // Writes both fields together, keeping the current score.
                ChallengeValue = string.Format ("{0}/{1}", value, Score);
            }
        }

        /// <summary>
        /// Gets or sets the score.
        /// </summary>
        /// <value>The score.</value>
        public int Score
        {
            get
            {
                // Throws if the second field is missing or not an integer.
                return int.Parse (ChallengeValue.Split (new[] { '/' })[1]);
            }
            set
            {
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

            // Only the score field of the incoming value is read; its level name is ignored.
            var scoreValue = int.Parse (challengeValue.Split (new[] { '/' })[1]);

            if (userId == ChallengeStarterId)
            {
                // The incoming score is the user's own, so beating the stored score wins. For
                // example, stored 100 against incoming 120 wins.
                if (Score < scoreValue)
                {
                    Winner = ChallengeWinner.Starter;
                    return true;
                }

                Winner = Score > scoreValue ? ChallengeWinner.Target : ChallengeWinner.Draw;
                return false;
            }

            // Any id other than the starter is treated as the target.
            if (Score < scoreValue)
            {
                Winner = ChallengeWinner.Target;
                return true;
            }

            Winner = Score > scoreValue ? ChallengeWinner.Starter : ChallengeWinner.Draw;
            return false;
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Builds the value string.
        /// </summary>
        /// <returns>The value string.</returns>
        /// <param name="levelName">Level name.</param>
        /// <param name="score">Score.</param>
        public static string BuildValueString (string levelName, int score)
        {
            return string.Format ("{0}/{1}", levelName, score);
        }


        /// <summary>
        /// Creates a new score challenge.
        /// </summary>
        /// <returns>The score challenge.</returns>
        /// <param name="levelName">Level name.</param>
        /// <param name="score">Score.</param>
        /// <param name="recieverId">Identifier.</param>
        public static ScoreChallenge CreateScoreChallenge (string levelName, int score, long recieverId)
        {
            return new ScoreChallenge
            {
                ChallengeValue = string.Format("{0}/{1}", levelName, score),
                ChallengeTargetId = recieverId
            };
        }

        #endregion
    }
}
