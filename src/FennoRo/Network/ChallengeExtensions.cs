using System.Globalization;

using RalviTra.Library.Extensions;
using RalviTra.Library.Localization;

namespace FennoRo.Network
{
    /// <summary>
    /// Display texts of challenges (type names and descriptions, localized) and the value string a
    /// finished Yeti challenge is completed with.
    /// </summary>
    public static class ChallengeExtensions
    {
        /// <summary>
        /// The word a Yeti challenge spells; a player whose status reaches its length has lost.
        /// </summary>
        public static string YetiLetters
        {
            get { return YetiChallenge.YetiWord; }
        }

        /// <summary>
        /// The localized name of a challenge type, e.g. "Beat the score".
        /// </summary>
        public static string TypeString(this ChallengeType type)
        {
            switch (type)
            {
                case ChallengeType.BeatTheScore:
                    return Localization.Instance.GetLocalizedString("challenge_type_score");
                case ChallengeType.TimeAttack:
                    return Localization.Instance.GetLocalizedString("challenge_type_time");
                case ChallengeType.Yeti:
                    return Localization.Instance.GetLocalizedString("challenge_type_yeti");
                case ChallengeType.SuperTimeAttack:
                    return Localization.Instance.GetLocalizedString("challenge_type_super_time");
                default:
                    return type.ToString();
            }
        }

        /// <summary>
        /// The localized line a challenge card shows under the type: the score or time to beat and
        /// where, or for a Yeti challenge the letters each player has.
        /// </summary>
        public static string GetDescriptionString(this IChallenge challenge)
        {
            var scoreChallenge = challenge as ScoreChallenge;
            if (scoreChallenge != null)
            {
                // {0} score, {1} level name (e.g. C01L03).
                return Localization.Instance.GetLocalizedString(
                    "challenge_description_score",
                    scoreChallenge.Score.ToString(CultureInfo.InvariantCulture),
                    scoreChallenge.LevelName);
            }

            var timeChallenge = challenge as TimeChallenge;
            if (timeChallenge != null)
            {
                // {0} time, {1} level name.
                return Localization.Instance.GetLocalizedString(
                    "challenge_description_time",
                    timeChallenge.Time.TimeString(),
                    timeChallenge.LevelName);
            }

            var superTimeChallenge = challenge as SuperTimeChallenge;
            if (superTimeChallenge != null)
            {
                // {0} time, {1} chapter number.
                return Localization.Instance.GetLocalizedString(
                    "challenge_description_super_time",
                    superTimeChallenge.Time.TimeString(),
                    superTimeChallenge.Chapter.ToString(CultureInfo.InvariantCulture));
            }

            var yetiChallenge = challenge as YetiChallenge;
            if (yetiChallenge != null)
            {
                // {0} the starter's letters, {1} the target's letters, e.g. "YE" and "Y"; empty
                // while a player has none.
                return Localization.Instance.GetLocalizedString(
                    "challenge_description_yeti",
                    YetiChallenge.StatusInText(yetiChallenge.StatusPlayer1),
                    YetiChallenge.StatusInText(yetiChallenge.StatusPlayer2));
            }

            return challenge.ChallengeType.TypeString();
        }

        /// <summary>
        /// The value a finished Yeti challenge is completed with: both statuses, the level and the
        /// score, in the challenge's own "statusP1/statusP2/level/score" layout.
        /// </summary>
        public static string ValueString(this YetiChallenge challenge)
        {
            return YetiChallenge.BuildValueString(challenge.StatusPlayer1, challenge.StatusPlayer2, challenge.LevelName, challenge.Score);
        }
    }
}
