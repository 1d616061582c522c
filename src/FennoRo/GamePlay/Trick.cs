/*
 * Trick kinds numbered from None at zero; each group (air, grab, manual, grind) begins with a
 * Default member.
 */
namespace FennoRo.GamePlay
{
    public enum Trick
    {
        None = 0,
        AirDefault,
        AirTime,
        Backflip,
        Frontflip,
        GrabDefault,
        NoseGrab,
        TailGrab,
        ManualDefault,
        Manual,
        NoseManual,
        GrindDefault,
        FiftyFifty,
        NoseGrind,
        TailGrind,
        TrickEnded
    }
}
