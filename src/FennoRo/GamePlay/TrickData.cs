/*
 * Tuning values and default templates for trick detection. The templates are shared static objects
 * of a mutable class, so TrickManager copies them with the TrickInfo copy constructor before
 * changing any field. StartDelay is how many seconds a trick must last before it joins a sequence.
 * EndDelay is how long it survives after its condition stops. ScoreMultiplier weighs its per-frame
 * score.
 */
namespace FennoRo.GamePlay
{
    public static class TrickData
    {
        /// <summary>
        /// The first flip of a sequence needs more than 200 degrees of gathered rotation; each
        /// later flip needs more than 360.
        /// </summary>
        public const float FirstFlipAngle = 200f;
        public const float FlipScore = 500f;
        /// <summary>
        /// A pose counts as a grab only with vector length at least 0.9 and y between -0.8 and
        /// -0.1.
        /// </summary>
        public const float MinimumPoseMagnitude = 0.9f;
        public const float MinimumPoseInfoY = -0.8f;
        public const float MaximumPoseInfoY = -0.1f;

        public static readonly TrickInfo None = new TrickInfo {Trick = Trick.None};

        public static readonly TrickInfo Manual = new TrickInfo
                                                  {
                                                      Trick = Trick.ManualDefault,
                                                      StartDelay = 0.3f,
                                                      EndDelay = 0.1f,
                                                      ScoreMultiplier = 0.75f
                                                  };

        public static readonly TrickInfo Grind = new TrickInfo
                                                 {
                                                     Trick = Trick.GrindDefault,
                                                     StartDelay = 0.25f,
                                                     EndDelay = 0.1f,
                                                     ScoreMultiplier = 1.3f
                                                 };

        public static readonly TrickInfo Air = new TrickInfo
                                               {
                                                   Trick = Trick.AirDefault,
                                                   StartDelay = 0.2f,
                                                   EndDelay = 0.1f,
                                                   ScoreMultiplier = 0.9f
                                               };

        public static readonly TrickInfo Grab = new TrickInfo
                                                {
                                                    Trick = Trick.GrabDefault,
                                                    StartDelay = 0.2f,
                                                    EndDelay = 0.1f,
                                                    ScoreMultiplier = 1.1f
                                                };
    }
}
