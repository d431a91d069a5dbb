/*
 * Maps a score to a localized rating name through a list of upper bounds; the list is sorted
 * ascending, and the first bound at or above the score picks the key.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Level Rules/Score Naming")]
public class LevelRulesScoreNaming : ScriptableObject
{
    [System.Serializable]
    public struct ScoreToKey
    {
        public int score;
        public string key;

        public ScoreToKey(int score_, string key_)
        {
            score = score_;
            key = key_;
        }
    }
    [Tooltip("The score is the maximum score for the score name key")]
    [SerializeField] protected System.Collections.Generic.List<ScoreToKey> maxScoreForNameKeys;

    /// <summary>
    /// Fills the default bounds; serialized data that Unity deserializes into the asset replaces
    /// them.
    /// </summary>
    public LevelRulesScoreNaming()
    {
        System.Collections.Generic.List<ScoreToKey> maxScoreForNameKeys = new System.Collections.Generic.List<ScoreToKey>(5);
        maxScoreForNameKeys.Add(new ScoreToKey(20, "SCORE_NAME_BAD"));
        maxScoreForNameKeys.Add(new ScoreToKey(40, "SCORE_NAME_AVERAGE"));
        maxScoreForNameKeys.Add(new ScoreToKey(80, "SCORE_NAME_GOOD"));
        maxScoreForNameKeys.Add(new ScoreToKey(100, "SCORE_NAME_EXCELLENT"));
        maxScoreForNameKeys.Add(new ScoreToKey(200, "SCORE_NAME_PERFECT"));
        this.maxScoreForNameKeys = maxScoreForNameKeys;
    }

    private void Awake()
    {
        maxScoreForNameKeys.Sort((ScoreToKey a, ScoreToKey b) =>
        {
            if (a.score < b.score)
                return -1;
            else if (a.score > b.score)
                return 1;
            return 0;
        });
    }

    public string LocalizedNameForScore(int score)
    {
        // Example: a score of 50 skips 20 and 40 and returns the localized text for the 80 key; a
        // score above every bound returns an empty string.
        foreach (var itRecord in maxScoreForNameKeys)
        {
            if (score > itRecord.score)
                continue;
            return Localization.Get(itRecord.key, true);
        }
        return string.Empty;
    }
}
