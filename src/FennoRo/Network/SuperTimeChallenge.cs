/*
 * Time-attack challenge tied to a chapter number, stored in ChallengeValue as "chapter/time". The
 * properties parse that string on every read and rewrite the whole string on every write. Complete
 * compares the stored time against the opponent's.
 */
namespace FennoRo.Network
{
    public class SuperTimeChallenge : Challenge
    {
        public SuperTimeChallenge()
        {
            ChallengeType = ChallengeType.SuperTimeAttack;
            ChallengeValue = "none/0";
        }

        /// <summary>
        /// TryParse makes the default "none" chapter read as 0 instead of throwing.
        /// </summary>
        public int Chapter
        {
            get
            {
                int chapter;
                int.TryParse(ChallengeValue.Split(new[] { '/' })[0], out chapter);
                return chapter;
            }
            set
            {
                // Pads the chapter to two digits: Chapter = 3 with Time 12.5 gives "03/12.5". Time
                // is read first, so the time part must already parse.
                ChallengeValue = string.Format("{0:D2}/{1}", value, Time);
            }
        }

        public float Time
        {
            get
            {
                return float.Parse(ChallengeValue.Split(new[] { '/' })[1]);
            }
            set
            {
                // Reads Chapter first, which is 0 while the default "none" value is still in
                // place.
                ChallengeValue = string.Format("{0:D2}/{1}", Chapter, value);
            }
        }

        /// <summary>
        /// The caller's side wins when the stored Time exceeds the parsed time. With Time 40 and
        /// "03/35", the call returns true, and Winner is Starter for the starter's id or Target for
        /// any other id. Equal times give Draw. Only the time part of challengeValue is read.
        /// </summary>
        public override bool Complete(long userId, string challengeValue)
        {
            Status = ChallengeStatus.Completed;

            var timeValue = float.Parse(challengeValue.Split(new[] { '/' })[1]);

            if (userId == ChallengeStarterId)
            {
                if (Time > timeValue)
                {
                    Winner = ChallengeWinner.Starter;
                    return true;
                }

                Winner = Time < timeValue ? ChallengeWinner.Target : ChallengeWinner.Draw;
                return false;
            }

            if (Time > timeValue)
            {
                Winner = ChallengeWinner.Target;
                return true;
            }

            Winner = Time < timeValue ? ChallengeWinner.Starter : ChallengeWinner.Draw;
            return false;
        }

        /// <summary>
        /// Unlike the Chapter setter, this does no zero padding: chapter "3" and time 12.5 give
        /// "3/12.5". The Chapter getter still parses both forms.
        /// </summary>
        public static string BuildValueString(string chapter, float time)
        {
            return string.Format("{0}/{1}", chapter, time);
        }

        /// <summary>
        /// Writes ChallengeValue directly, so the chapter is not padded, and ChallengeStarterId
        /// stays unset here.
        /// </summary>
        public static SuperTimeChallenge CreateSuperTimeChallenge(int chapter, float time, long recieverId)
        {
            return new SuperTimeChallenge
            {
                ChallengeValue = string.Format("{0}/{1}", chapter, time),
                ChallengeTargetId = recieverId
            };
        }
    }
}
