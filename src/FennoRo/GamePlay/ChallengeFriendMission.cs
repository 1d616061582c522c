/*
 * Counts challenges the player creates: the constructor subscribes to the challenge manager's
 * creation event, each event raises Amount by one, and Dispose removes the subscription.
 */
namespace FennoRo.GamePlay
{
    using FennoRo.Network;

    public class ChallengeFriendMission : Mission
    {
        public ChallengeFriendMission(MissionData missionData, int amount) : base(missionData, amount)
        {
            NetworkManager.Instance.ChallengeManager.ChallengeCreatedEvent += new ChallengeManager.ChallengeCreatedDelegate(this.ChallengeCreated);
        }

        protected override void Dispose(bool disposing)
        {
            if (!base.IsDisposed && disposing)
            {
                // A new delegate over the same target and method compares equal, so this removes
                // the handler added in the constructor.
                NetworkManager.Instance.ChallengeManager.ChallengeCreatedEvent -= new ChallengeManager.ChallengeCreatedDelegate(this.ChallengeCreated);
            }
            base.Dispose(disposing);
        }

        private void ChallengeCreated(ChallengeManager sender, ChallengeCreatedArgs eventArgs)
        {
            base.Amount++;
        }
    }
}
