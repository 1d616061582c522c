/*
 * Base for two-player challenges. Subclasses keep their data in the ChallengeValue string, and
 * Complete parses an opponent's value to record Status and Winner, which IsWinner then reads.
 */
namespace FennoRo.Network
{
    public abstract class Challenge : IChallenge
    {
        public int ChallengeId { get; set; }

        public long ChallengeStarterId { get; set; }

        public long ChallengeTargetId { get; set; }

        public ChallengeType ChallengeType { get; set; }

        public string ChallengeValue { get; set; }

        public ChallengeStatus Status { get; set; }

        public ChallengeWinner Winner { get; set; }

        public string GhostFile { get; set; }


        public abstract bool Complete (long userId, string challengeValue);

        /// <summary>
        /// Returns false until the challenge is completed, and also for any Draw or an id that is
        /// neither player. The starter check runs first, so if the starter and target ids are
        /// equal, that user only wins as Starter.
        /// </summary>
        public bool IsWinner (long facebookId)
        {
            if (Status != ChallengeStatus.Completed)
                return false;
            return facebookId == ChallengeStarterId ? Winner == ChallengeWinner.Starter : facebookId == ChallengeTargetId && Winner == ChallengeWinner.Target;
        }
    }
}
