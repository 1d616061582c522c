/*
 * Kinds of mission reward: coins or rewinds, numbered zero and one.
 */
namespace FennoRo.GamePlay
{
    public enum MissionRewardType
    {
        Coins,
        Rewinds
    }
}
