/*
 * Mission goals, numbered implicitly from CollectCoinsSingleLevel at zero and grouped into
 * collecting, scoring, timing, flip counts, and specific tricks or events; reordering members
 * changes every later numeric value.
 */
namespace FennoRo.GamePlay
{
    public enum MissionType
    {
        CollectCoinsSingleLevel = 0,
        CollectCoins,
        GetScoreLevel,
        GetScoreTrick,

        BeatHighscore,
        BeatTime,

        FrontFlipsSingleJump,
        FrontFlipsSingleLevel,
        FrontFlips,
        BackFlipsSingleJump,
        BackFlipsSingleLevel,
        BackFlips,

        GrindManualTrick,
        BackflipManualTrick,
        FrontflipManualTrick,
        TailNoseGrindTrick,
        AirTimeTrick,
        ChallengeFriend,
        PlayWithEquipment,
        UseRewind,
        HeadStuck,
        MultiplayerBeatTime,
        MultiplayerBeatScore
    }
}
