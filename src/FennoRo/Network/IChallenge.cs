/*
 * Challenge between two players identified by long ids; the enums give its type, acceptance status
 * and winner, and the interface exposes its value, ghost file and a winner check by Facebook id.
 * Zero is the unaccepted and no-winner default.
 */
namespace FennoRo.Network
{
    public enum ChallengeStatus
    {
        Unaccepted = 0,
        Accepted = 1,
        Completed = 2
    }

    public enum ChallengeWinner
    {
        None = 0,
        Starter = 1,
        Target = 2,
        Draw = 3
    }

    public enum ChallengeType
    {
        BeatTheScore = 0,
        TimeAttack = 1,
        Yeti = 2,
        SuperTimeAttack = 3
    }

    public interface IChallenge
    {
        int ChallengeId { get; }
        long ChallengeStarterId { get; }
        long ChallengeTargetId { get; }

        ChallengeType ChallengeType { get; }
        string ChallengeValue { get; }

        ChallengeStatus Status { get; }
        ChallengeWinner Winner { get; }

        string GhostFile { get; }

        bool IsWinner(long facebookId);
    }
}
