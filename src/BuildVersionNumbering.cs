/*
 * Detects a build version change at startup. Awake parses the number last saved under
 * BUILD_VERSION into the previous* properties and compares it with the current one. On any
 * difference it sets needsUpdate, invokes versionChangeListeners and saves the current number. All
 * state is static and shared.
 */
using UnityEngine;

public class BuildVersionNumbering : MonoBehaviour
{
    protected const char separator = '.';

    public static int version
    {
        get;
        protected set;
    }

    public static int majorRevision
    {
        get;
        protected set;
    }

    public static int minorRevision
    {
        get;
        protected set;
    }

    public static int previousVersion
    {
        get;
        protected set;
    }

    public static int previousMajorRevision
    {
        get;
        protected set;
    }

    public static int previousMinorRevision
    {
        get;
        protected set;
    }

    protected static bool mNeedsUpdate = false;
    public static bool needsUpdate
    {
        get
        {
            return mNeedsUpdate;
        }
        protected set
        {
            mNeedsUpdate = value;
        }
    }

    public delegate void VersionEvent();
    public static VersionEvent versionChangeListeners;

    public string NumberToString()
    {
        // The leading "" makes this string concatenation, so 1, 2, 3 gives "1.2.3".
        return "" + version + separator + majorRevision + separator + minorRevision;
    }

    private void Awake()
    {
        string str = BasePlayerPrefs<CustomPlayerPrefs>.GetString("BUILD_VERSION", string.Empty);

        // An empty or non-numeric part fails TryParse and leaves that previous value unchanged, 0
        // on first run.
        string[] strings = str.Split(separator);
        int numbers = strings.Length;
        int number;
        if (numbers >= 1 && int.TryParse(strings[0], out number))
        {
            previousVersion = number;
        }
        if (numbers >= 2 && int.TryParse(strings[1], out number))
        {
            previousMajorRevision = number;
        }
        if (numbers >= 3 && int.TryParse(strings[2], out number))
        {
            previousMinorRevision = number;
        }

        if (previousVersion == version && previousMajorRevision == majorRevision && previousMinorRevision == minorRevision)
        {
            return;
        }

        BuildVersionNumbering.needsUpdate = true;

        // Listeners run before the save, so a throwing listener leaves the old number stored.
        if (versionChangeListeners != null)
        {
            versionChangeListeners();
        }

        // save
        BasePlayerPrefs<CustomPlayerPrefs>.SetString("BUILD_VERSION", NumberToString());
    }
}
