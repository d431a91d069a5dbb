/*
 * Converts between script tokens and the CharacterID and Mood enums using string tables in which a
 * string's index equals the enum's numeric value.
 */
namespace Narrative {

    public class NarrativeHelper {

        /// <summary>
        /// Wraps the sequence separator for string split calls. The const can be used here even
        /// though it is declared below.
        /// </summary>
        public static readonly string[] SEQUENCE_SEPARATORS = { SEQUENCE_SEPARATOR };
        public const string SEQUENCE_SEPARATOR = "[END]";

        public static readonly string[] idsToStrings = new string[] { OFF_CHARACTER, DANNY, KURT, ANDY, MONIQUE, MIKE, BOSS, CUSTOM_1, CUSTOM_2, CUSTOM_3 };
        public static readonly string[] moodsToStrings = new string[] { "NEUTRAL", "SARCASM", "FUN", "HAPPY", "ANGER", "SAD", "DOUBT", "AROUSED", "ASTONISHED" };

        public const string OFF_CHARACTER = "OFF";
        public const string DANNY = "DD";
        public const string KURT = "KK";
        public const string ANDY = "AA";
        public const string MONIQUE = "MM";
        public const string MIKE = "MK";
        public const string BOSS = "BOSS";
        public const string CUSTOM_1 = "CUSTOM_1";
        public const string CUSTOM_2 = "CUSTOM_2";
        public const string CUSTOM_3 = "CUSTOM_3";

        public static string CharacterIDToString(CharacterID id) {
            int index = (int)id;
            // Values past the end of the table give an empty string.
            if(index >= NarrativeHelper.idsToStrings.Length) {
                return string.Empty;
            }
            return NarrativeHelper.idsToStrings[index];
        }

        public static CharacterID StringToCharacterID(string idName) {
            // Matching ignores case by upper-casing the input. Example: "kk" becomes "KK", found
            // at index 2, so (CharacterID)2 is returned. No match gives CharacterID.Invalid.
            idName = idName.ToUpper();
            for(int i = 0; i < NarrativeHelper.idsToStrings.Length; ++i) {
                if(System.String.Equals(idName, NarrativeHelper.idsToStrings[i])) {
                    return (CharacterID)i;
                }
            }
            return CharacterID.Invalid;
        }

        public static string MoodToString(Mood mood) {
            int index = (int)mood;
            if(index >= NarrativeHelper.moodsToStrings.Length) {
                return string.Empty;
            }
            return NarrativeHelper.moodsToStrings[index];
        }

        public static Mood StringToMood(string idName) {
            idName = idName.ToUpper();
            // The same linear search over the mood table. No match returns Mood.Invalid.
            for(int i = 0; i < NarrativeHelper.moodsToStrings.Length; ++i) {
                if(System.String.Equals(idName, NarrativeHelper.moodsToStrings[i])) {
                    return (Mood)i;
                }
            }
            return Mood.Invalid;
        }

    }

}
