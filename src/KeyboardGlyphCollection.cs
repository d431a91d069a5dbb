/*
 * Resolves keyboard glyphs, both a sprite and a text label, for actions and directions from the
 * player's Rewired keyboard bindings. Awake builds per-key and per-direction dictionaries from the
 * serialized arrays before any lookup. Each GetSprite/GetText pair shares a helper that finds the
 * bound KeyCode: the first keyboard button map with the action, or, for a direction, the first
 * element in the category's keyboard map that fits the direction's pole. Text comes from the key's
 * configured entry when it has one; otherwise digit keys get short forms and other keys their
 * KeyCode name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Rewired;

public class KeyboardGlyphCollection : InputGlyphCollection
{
    [Serializable]
    public struct KeyCodeToGlyph
    {
        public KeyCode keyCode;
        public Sprite sprite;
        public string altText;

        public KeyCodeToGlyph(KeyCode k, Sprite spr, string t)
        {
            keyCode = k;
            sprite = spr;
            altText = t;
        }
    }

    [Serializable]
    public struct KeyGlyph
    {
        public Sprite sprite;
        public string text;

        public KeyGlyph(Sprite spr, string t)
        {
            sprite = spr;
            text = t;
        }
    }

    /// <summary>
    /// Equality and hashing both come straight from the enum's integer value.
    /// </summary>
    public struct KeyCodeComparer : IEqualityComparer<KeyCode>
    {
        public bool Equals(KeyCode a, KeyCode b)
        {
            return a == b;
        }

        public int GetHashCode(KeyCode a)
        {
            return (int)a;
        }

        public readonly static KeyCodeComparer Default = new KeyCodeComparer();
    }

    [Serializable]
    public struct DirectionToGlyph
    {
        public Directions direction;
        public Sprite sprite;
        public string altText;

        public DirectionToGlyph(Directions d, Sprite spr, string t)
        {
            direction = d;
            sprite = spr;
            altText = t;
        }
    }

    /// <summary>
    /// Returned by the sprite getters when no key is bound or the bound key has no dictionary
    /// entry.
    /// </summary>
    public Sprite defaultBackgroundSprite;

    /// <summary>
    /// A listed key's altText is returned as is by GetText, so an entry with null text yields null
    /// rather than the KeyCode name.
    /// </summary>
    [SerializeField]
    public KeyCodeToGlyph[] keysToSprites = new KeyCodeToGlyph[20]
    {
        new KeyCodeToGlyph(KeyCode.Return, null, null),
        new KeyCodeToGlyph(KeyCode.Space, null, null),
        new KeyCodeToGlyph(KeyCode.Escape, null, "Esc"),

        new KeyCodeToGlyph(KeyCode.LeftArrow, null, null),
        new KeyCodeToGlyph(KeyCode.UpArrow, null, null),
        new KeyCodeToGlyph(KeyCode.RightArrow, null, null),
        new KeyCodeToGlyph(KeyCode.DownArrow, null, null),

        new KeyCodeToGlyph(KeyCode.LeftShift, null, null),
        new KeyCodeToGlyph(KeyCode.RightShift, null, null),
        new KeyCodeToGlyph(KeyCode.LeftControl, null, "Ctrl"),
        new KeyCodeToGlyph(KeyCode.RightControl, null, "Ctrl"),
        new KeyCodeToGlyph(KeyCode.LeftAlt, null, "Alt"),
        new KeyCodeToGlyph(KeyCode.RightAlt, null, "Alt"),
        new KeyCodeToGlyph(KeyCode.Tab, null, "Tab"),

        new KeyCodeToGlyph(KeyCode.Delete, null, "Del"),
        new KeyCodeToGlyph(KeyCode.Insert, null, "Ins"),
        new KeyCodeToGlyph(KeyCode.PageUp, null, "PgU"),
        new KeyCodeToGlyph(KeyCode.PageDown, null, "PgD"),
        new KeyCodeToGlyph(KeyCode.Home, null, null),
        new KeyCodeToGlyph(KeyCode.End, null, "End"),
    };

    /// <summary>
    /// The capacity of 30 is only an initial size; the comparer hashes each KeyCode to its integer
    /// value.
    /// </summary>
    protected Dictionary<KeyCode, KeyGlyph> keysToGlyphsDictionary = new Dictionary<KeyCode, KeyGlyph>(30, KeyboardGlyphCollection.KeyCodeComparer.Default);

    [SerializeField]
    public DirectionToGlyph[] directionsToSprites = new DirectionToGlyph[4]
    {
        new DirectionToGlyph(Directions.Left, null, null),
        new DirectionToGlyph(Directions.Up, null, null),
        new DirectionToGlyph(Directions.Right, null, "Esc"),
        new DirectionToGlyph(Directions.Down, null, null),
    };

    protected Dictionary<Directions, KeyGlyph> directionsToGlyphsDictionary = new Dictionary<Directions, KeyGlyph>(4, DirectionUtilities.DirectionsComparer.Default);


    private void Awake()
    {
        // When two entries share a KeyCode, the later one replaces the earlier one.
        for (int i = 0; i < keysToSprites.Length; i++)
        {
            KeyCodeToGlyph pair = keysToSprites[i];

            KeyCode key = pair.keyCode;
            if (keysToGlyphsDictionary.ContainsKey(key))
            {
                keysToGlyphsDictionary[key] = new KeyGlyph(pair.sprite, pair.altText);
            }
            else
            {
                keysToGlyphsDictionary.Add(key, new KeyGlyph(pair.sprite, pair.altText));
            }
        }

        for (int i = 0; i < directionsToSprites.Length; i++)
        {
            DirectionToGlyph pair = directionsToSprites[i];

            Directions key = pair.direction;
            if (directionsToGlyphsDictionary.ContainsKey(key))
            {
                directionsToGlyphsDictionary[key] = new KeyGlyph(pair.sprite, pair.altText);
            }
            else
            {
                directionsToGlyphsDictionary.Add(key, new KeyGlyph(pair.sprite, pair.altText));
            }
        }
    }

    protected override Sprite GetSprite(int playerID, ActionKey key, int category)
    {
        KeyCode keyCode;
        if (KeyCodeForAction(playerID, key, out keyCode))
        {
            if (keysToGlyphsDictionary.ContainsKey(keyCode))
            {
                KeyGlyph keyGlyph = keysToGlyphsDictionary[keyCode];
                // A listed key with no sprite still falls back to defaultBackgroundSprite.
                if (keyGlyph.sprite != null)
                {
                    return keyGlyph.sprite;
                }
            }
        }

        return defaultBackgroundSprite;
    }

    protected override string GetText(int playerID, ActionKey key, int category)
    {
        KeyCode keyCode;
        if (KeyCodeForAction(playerID, key, out keyCode))
        {
            if (keysToGlyphsDictionary.ContainsKey(keyCode))
            {
                KeyGlyph keyGlyph = keysToGlyphsDictionary[keyCode];
                return keyGlyph.text;
            }
        }
        else
        {
            // No binding gives empty text. A bound key that has no entry in the dictionary falls
            // through to the formatting below.
            return string.Empty;
        }

        // For example, Alpha7 minus Alpha0 is 7, giving "7", and Keypad3 gives "KP3". Any other
        // key, such as F1, uses its enum name.
        if (keyCode >= KeyCode.Alpha0 && keyCode <= KeyCode.Alpha9)
        {
            return ((int)(keyCode - KeyCode.Alpha0)).ToString();
        }
        else if (keyCode >= KeyCode.Keypad0 && keyCode <= KeyCode.Keypad9)
        {
            return "KP" + ((int)(keyCode - KeyCode.Keypad0)).ToString();
        }

        return keyCode.ToString();
    }

    protected bool KeyCodeForAction(int playerID, ActionKey actionKey, out KeyCode keyCode)
    {
        // KeyCode.A only fills the out parameter; callers must check the return value before using
        // keyCode.
        keyCode = KeyCode.A;

        // playerID is 1-based here, while Rewired player indices start at 0.
        Player rewiredPlayer = ReInput.players.GetPlayer(playerID - 1);
        if (rewiredPlayer == null)
        {
            return false;
        }

        ActionElementMap elementMap = rewiredPlayer.controllers.maps.GetFirstButtonMapWithAction(ControllerType.Keyboard, (int)actionKey, true);
        if (elementMap == null)
        {
            return false;
        }

        keyCode = elementMap.keyCode;
        return true;
    }

    protected override Sprite GetSprite(int playerID, Directions direction, int category)
    {
        KeyCode keyCode;
        if (KeyCodeForDirection(playerID, direction, category, out keyCode))
        {
            if (keysToGlyphsDictionary.ContainsKey(keyCode))
            {
                // Unlike the action overload, a listed key's sprite is returned even when it is
                // null.
                return keysToGlyphsDictionary[keyCode].sprite;
            }
        }

        return defaultBackgroundSprite;
    }

    protected override string GetText(int playerID, Directions direction, int category)
    {
        KeyCode keyCode;
        if (KeyCodeForDirection(playerID, direction, category, out keyCode))
        {
            if (keysToGlyphsDictionary.ContainsKey(keyCode))
            {
                return keysToGlyphsDictionary[keyCode].text;
            }
        }
        else
        {
            return string.Empty;
        }

        if (keyCode >= KeyCode.Alpha0 && keyCode <= KeyCode.Alpha9)
        {
            return ((int)(keyCode - KeyCode.Alpha0)).ToString();
        }
        else if (keyCode >= KeyCode.Keypad0 && keyCode <= KeyCode.Keypad9)
        {
            return "KP" + ((int)(keyCode - KeyCode.Keypad0)).ToString();
        }

        return keyCode.ToString();
    }

    protected bool KeyCodeForDirection(int playerID, Directions direction, int category, out KeyCode keyCode)
    {
        keyCode = KeyCode.A;

        Player rewiredPlayer = ReInput.players.GetPlayer(playerID - 1);

        if (rewiredPlayer == null)
        {
            return false;
        }

        // Only the map of keyboard id 0 in the category is searched.
        ControllerMap map = rewiredPlayer.controllers.maps.GetFirstMapInCategory(ControllerType.Keyboard, 0, category);
        if (map == null)
        {
            return false;
        }
        // In the UI category the direction code is offset by Horizontal_UI to reach the UI action.
        ActionElementMap[] maps = map.GetElementMapsWithAction(InputMappings.CodeForInGameDirection(direction) + (category == InputMappings.CategoryUI ? InputMappings.Horizontal_UI : 0));

        // Left and Down map to the negative pole and every other direction to the positive pole.
        Pole pole = (direction == Directions.Left || direction == Directions.Down) ? Pole.Negative : Pole.Positive;
        for (int i = 0; i < maps.Length; i++)
        {
            ActionElementMap axisMap = maps[i];

            // Buttons must drive the matching pole, while axis elements are accepted for either
            // pole. The first element that qualifies supplies the key.
            if ((axisMap.elementType == ControllerElementType.Button && axisMap.axisContribution == pole) || axisMap.elementType == ControllerElementType.Axis)
            {
                keyCode = axisMap.keyCode;
                return true;
            }
        }

        return false;
    }
}
