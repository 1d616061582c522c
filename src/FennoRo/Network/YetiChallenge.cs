using UnityEngine;

namespace FennoRo.Network
{
    /// <summary>
    /// Yeti challenge.
    /// </summary>
    /// <seealso cref="FennoRo.Network.Challenge" />
    public class YetiChallenge : Challenge
    {
        /// <summary>
        /// Each player's status counts the letters earned from this word, from 0 to 4.
        /// </summary>
        public const string YetiWord = "YETI";

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="YetiChallenge"/> class.
        /// </summary>
        public YetiChallenge ()
        {
            ChallengeType = ChallengeType.Yeti;
            // Layout is "statusP1/statusP2/level/score".
            ChallengeValue = "0/0/none/0";

            // Here Winner holds whose turn it is, not the result; it starts with the target.
            Winner = ChallengeWinner.Target;
        }

        #endregion

        #region Interface

        /// <summary>
        /// Gets or sets the status player 1.
        /// </summary>
        /// <value>The status player 1.</value>
        public int StatusPlayer1
        {
            get
            {
                return int.Parse (ChallengeValue.Split (new[] { '/' })[0]);
            }
            set
            {
                // Each setter rebuilds all four fields, reading the other three from the current
                // value.
                ChallengeValue = BuildValueString (value, StatusPlayer2, LevelName, Score);
            }
        }

        /// <summary>
        /// Gets or sets the status player 2.
        /// </summary>
        /// <value>The status player 2.</value>
        public int StatusPlayer2
        {
            get
            {
                return int.Parse (ChallengeValue.Split (new[] { '/' })[1]);
            }
            set
            {
                ChallengeValue = BuildValueString (StatusPlayer1, value, LevelName, Score);
            }
        }


        /// <summary>
        /// Gets or sets the name of the level.
        /// </summary>
        /// <value>The name of the level.</value>
        public string LevelName
        {
            get
            {
                return ChallengeValue.Split (new[] { '/' })[2];
            }
            set
            {
                ChallengeValue = BuildValueString (StatusPlayer1, StatusPlayer2, value, Score);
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
                return int.Parse (ChallengeValue.Split (new[] { '/' })[3]);
            }
            set
            {
                ChallengeValue = BuildValueString (StatusPlayer1, StatusPlayer2, LevelName, value);
            }
        }

        /// <summary>
        /// Gets the current player.
        /// This is dependent on whose turn it is and not who is the starter and the target.
        /// </summary>
        /// <value>The current player.</value>
        public ChallengeWinner CurrentPlayer
        {
            // Whose turn it is, taken from the turn value stored in Winner.
            get { return Winner; }
        }

        /// <summary>
        /// Complete the specified challenge, resulting in the input user to win or lose the challenge.
        /// </summary>
        /// <param name="userId">User identifier.</param>
        /// <param name="challengeValue">Challenge value.</param>
        /// <returns>True if the input user wins; false if the input user loses.</returns>
        public override bool Complete (long userId, string challengeValue)
        {
            // No winner in Yeti challenges.
            Status = ChallengeStatus.Completed;
            // Winner is left unchanged, so IsWinner depends on whose turn it was at completion.
            return false;
        }

        /// <summary>
        /// Update the score.
        /// </summary>
        /// <param name="score">Score.</param>
        /// <param name="level">Level.</param>
        /// <returns><c>true</c>, if the current player has been switched, <c>false</c> othrewise.</returns>
        public bool Update (int score, string level = null)
        {
            // The previous score is read before it is overwritten, because the comparison below
            // needs it.
            int lastScore = Score;
            Score = score;

            if (string.IsNullOrEmpty (level))
            {
                // A lower score than before counts as the current player finishing the level and
                // earning a letter.
                if (score < lastScore)
                {
                    // Current player has completed the level.
                    if (CurrentPlayer == ChallengeWinner.Starter)
                    {
                        StatusPlayer1++;
                    }
                    else
                    {
                        StatusPlayer2++;
                    }

                    // The turn stays with the current player after a completion.
                    return false;
                }
                else 
                {
                    // Current player has lost.
                    if (CurrentPlayer == ChallengeWinner.Starter)
                    {
                        StatusPlayer2++;
                    }
                    else
                    {
                        StatusPlayer1++;
                    }

                    // Otherwise the opponent gets the letter and the caller is told to switch
                    // players. An equal score counts as a loss.
                    return true;
                }
            }

            // When a level is given, only the level name changes and no letters are awarded.
            LevelName = level;
            return false;
        }

        public void SwitchPlayers ()
        {
            // The turn is frozen once the challenge is completed.
            if (Status == ChallengeStatus.Completed)
                return;

            Winner = Winner == ChallengeWinner.Starter ? ChallengeWinner.Target : ChallengeWinner.Starter;
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Builds the value string.
        /// </summary>
        /// <returns>The value string.</returns>
        /// <param name="statusP1">Status p1.</param>
        /// <param name="statusP2">Status p2.</param>
        /// <param name="levelName">Level name.</param>
        /// <param name="score">Score.</param>
        public static string BuildValueString (int statusP1, int statusP2, string levelName, int score)
        {
            return string.Format ("{0}/{1}/{2}/{3}", statusP1, statusP2, levelName, score);
        }


        /// <summary>
        /// Statuses the in text.
        /// </summary>
        /// <returns>The in text.</returns>
        /// <param name="status">Status.</param>
        public static string StatusInText (int status)
        {
            // Returns the spelled prefix, for example 2 gives "YE". Throws for values below 0 or
            // above 4.
            return YetiWord.Substring (0, status);
        }


        /// <summary>
        /// Creates a new Yeti challenge.
        /// </summary>
        /// <returns>The yeti challenge.</returns>
        /// <param name="levelName">Level name.</param>
        /// <param name="score">Score.</param>
        /// <param name="recieverId">Identifier.</param>
        public static YetiChallenge CreateYetiChallenge (int levelName, int score, long recieverId)
        {
            // Both players start with status 0.
            return new YetiChallenge
            {
                ChallengeValue = string.Format("0/0/{0}/{1}", levelName, score),
                ChallengeTargetId = recieverId
            };
        }

        #endregion
    }
}
