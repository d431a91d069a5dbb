// Stand-in for NGUI (Localization): a key-to-text table per language, read from the "Localization" text asset in Resources when there is one.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
    public delegate void OnLocalizeNotification();

    /// <summary>Raised after the language changes.</summary>
    public static OnLocalizeNotification onLocalize;

    static string[] mLanguages;
    static Dictionary<string, string[]> mDictionary;
    static int mLanguageIndex = -1;

    public static string[] knownLanguages
    {
        get { Load(); return mLanguages; }
    }

    /// <summary>The current language, remembered in PlayerPrefs; an unknown name is ignored.</summary>
    public static string language
    {
        get
        {
            Load();
            if (mLanguageIndex < 0)
            {
                mLanguageIndex = System.Array.IndexOf(mLanguages, PlayerPrefs.GetString("Language", mLanguages[0]));
                if (mLanguageIndex < 0)
                    mLanguageIndex = 0;
            }
            return mLanguages[mLanguageIndex];
        }
        set
        {
            int index = System.Array.IndexOf(knownLanguages, value);
            if (index < 0 || value == language)
                return;
            mLanguageIndex = index;
            PlayerPrefs.SetString("Language", value);
            if (onLocalize != null)
                onLocalize();
        }
    }

    public static string Get(string key)
    {
        return Get(key, true);
    }

    /// <summary>The key's text in the current language, or the key itself when there is none.</summary>
    public static string Get(string key, bool warnIfMissing)
    {
        if (key == null)
            return null;
        _ = language; // loads the table and settles the language index
        string[] values;
        if (mDictionary.TryGetValue(key, out values) && mLanguageIndex < values.Length && values[mLanguageIndex].Length > 0)
            return values[mLanguageIndex];
        return key;
    }

    /// <summary>Reads the CSV table: a header "KEY,English,Spanish…", then one row per key.</summary>
    static void Load()
    {
        if (mDictionary != null)
            return;
        mDictionary = new Dictionary<string, string[]>();
        mLanguages = new string[] { "English", "Spanish" };

        TextAsset asset = Resources.Load<TextAsset>("Localization");
        if (asset == null)
            return;

        List<List<string>> rows = ParseCsv(asset.text);
        if (rows.Count == 0 || rows[0].Count < 2)
            return;
        mLanguages = rows[0].GetRange(1, rows[0].Count - 1).ToArray();
        for (int i = 1; i < rows.Count; i++)
        {
            List<string> row = rows[i];
            if (row.Count < 2 || row[0].Length == 0)
                continue;
            string[] values = new string[mLanguages.Length];
            for (int l = 0; l < values.Length; l++)
                values[l] = l + 1 < row.Count ? row[l + 1].Replace("\\n", "\n") : "";
            mDictionary[row[0]] = values;
        }
    }

    /// <summary>Splits CSV text into rows of fields; quoted fields may hold commas, newlines and doubled quotes.</summary>
    static List<List<string>> ParseCsv(string text)
    {
        List<List<string>> rows = new List<List<string>>();
        List<string> row = new List<string>();
        StringBuilder field = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (quoted)
            {
                if (c != '"')
                    field.Append(c);
                else if (i + 1 < text.Length && text[i + 1] == '"')
                    field.Append(text[++i]);
                else
                    quoted = false;
            }
            else if (c == '"')
                quoted = true;
            else if (c == ',')
            {
                row.Add(field.ToString());
                field.Clear();
            }
            else if (c == '\n' || c == '\r')
            {
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    i++;
                row.Add(field.ToString());
                field.Clear();
                rows.Add(row);
                row = new List<string>();
            }
            else
                field.Append(c);
        }
        if (field.Length > 0 || row.Count > 0)
        {
            row.Add(field.ToString());
            rows.Add(row);
        }
        return rows;
    }
}
