/*
 * Switches the localization language among the first two values of Languages. It keeps the current
 * one as an enum so that stepping works by index.
 */
using UnityEngine;

public class SelectLanguage : MonoBehaviour
{
    protected Languages language;

    void Start()
    {
        // Enum.Parse throws if the current language name is not a member of Languages.
        language = (Languages)System.Enum.Parse(typeof(Languages), Localization.language);
    }

    public void SetLanguage(string lang)
    {
        Localization.language = lang;
    }

    public Languages CycleLanguage()
    {
        // The index wraps modulo 2, so 0 becomes 1 and 1 becomes 0.
        language = (Languages)System.Enum.ToObject(typeof(Languages), ((int)language + 1) % 2);
        Localization.language = language.ToString();
        return language;
    }

    public void Previous()
    {
        int numberOfLanguage = (int)language;
        numberOfLanguage--;
        // Stepping back from 0 gives -1, which adding 2 turns into 1.
        if (numberOfLanguage < 0)
            numberOfLanguage += 2;
        else
            numberOfLanguage = numberOfLanguage % 2;

        language = (Languages)System.Enum.ToObject(typeof(Languages), numberOfLanguage);
        Localization.language = language.ToString();
    }

    public void Next()
    {
        int numberOfLanguage = (int)language;
        numberOfLanguage++;
        // Stepping forward from 1 gives 2, which the modulo turns into 0.
        if (numberOfLanguage < 0)
            numberOfLanguage += 2;
        else
            numberOfLanguage = numberOfLanguage % 2;

        language = (Languages)System.Enum.ToObject(typeof(Languages), numberOfLanguage);
        Localization.language = language.ToString();
    }
}
