/*
 * Picks joystick glyph sprites for actions and directions. Awake copies the serialized button and
 * stick arrays into dictionaries keyed by Rewired element identifier name, so it must run before
 * any lookup. Action lookups use the player's first joystick button map bound to the action.
 * Direction lookups pick a controller map (the last active controller first, then joystick 0) and
 * match button or axis elements against the direction's pole. IsValidForController accepts a
 * joystick only when one of joystickMaps has its hardware GUID, and a context-menu command fills
 * keysToSprites with element names read from those maps.
 */
using UnityEngine;
using System;
using System.Linq;
using Rewired;
using System.Collections.Generic;
using Rewired.Data.Mapping;

public class JoystickGlyphCollection : InputGlyphCollection
{
    [Serializable]
    public struct KeyCodeToSprite
    {
        public string buttonName;
        public Sprite sprite;

        public KeyCodeToSprite(string bName, Sprite spr)
        {
            buttonName = bName;

            sprite = spr;
        }
    }

    [Serializable]
    public struct StickToSprites
    {
        public string stickName;
        public Sprite spritePositive;
        public Sprite spriteNegative;

        public StickToSprites(string sName, Sprite sprN, Sprite sprP)
        {
            stickName = sName;

            spritePositive = sprP;
            spriteNegative = sprN;
        }
    }

    [SerializeField]
    protected Sprite defaultSprite;

    [SerializeField]
    public HardwareJoystickMap[] joystickMaps = new HardwareJoystickMap[0];

    /// <summary>
    /// The default entries carry names only and are given sprites in the inspector. A name must
    /// match the Rewired element identifier name exactly, because the dictionary built from it
    /// compares ordinally (case-sensitive).
    /// </summary>
    [SerializeField]
    protected KeyCodeToSprite[] keysToSprites = new KeyCodeToSprite[14]
    {
        new KeyCodeToSprite("A", null),
        new KeyCodeToSprite("B", null),
        new KeyCodeToSprite("X", null),
        new KeyCodeToSprite("Y", null),
        new KeyCodeToSprite("Right Shoulder", null),
        new KeyCodeToSprite("Left Shoulder", null),
        new KeyCodeToSprite("Right Trigger", null),
        new KeyCodeToSprite("Left Trigger", null),
        new KeyCodeToSprite("View", null),
        new KeyCodeToSprite("Menu", null),
        new KeyCodeToSprite("D-Pad Left", null),
        new KeyCodeToSprite("D-Pad Up", null),
        new KeyCodeToSprite("D-Pad Right", null),
        new KeyCodeToSprite("D-Pad Down", null),
    };
    /// <summary>
    /// The capacity of 10 is only an initial size. Awake fills this dictionary from keysToSprites.
    /// </summary>
    protected Dictionary<string, Sprite> buttonsToSpritesDictionary = new Dictionary<string, Sprite>(10, StringComparer.Ordinal);

    /// <summary>
    /// Each name is matched against axis element names. The negative sprite is shown for Left and
    /// Down, and the positive sprite for the other directions.
    /// </summary>
    [SerializeField]
    protected StickToSprites[] sticksToSprites = new StickToSprites[4]
    {
        new StickToSprites("Left Stick X", null, null),
        new StickToSprites("Left Stick Y", null, null),
        new StickToSprites("Right Stick X", null, null),
        new StickToSprites("Right Stick Y", null, null),
    };
    /// <summary>
    /// Read only by SpriteForFullDirection, which returns an entry's negative sprite, or its
    /// positive sprite when the negative one is null.
    /// </summary>
    [Tooltip("These are used when the whole stick is needed. Only the X axis is needed")]
    public StickToSprites[] allDirectionSticksToSprites = new StickToSprites[2]
    {
        new StickToSprites("Left Stick X", null, null),
        new StickToSprites("Right Stick X", null, null),
    };
    /// <summary>
    /// Pair.First holds the negative sprite and Second the positive one, as built in Awake.
    /// </summary>
    protected Dictionary<string, Pair<Sprite, Sprite>> sticksToSpritesDictionary = new Dictionary<string, Pair<Sprite, Sprite>>();


    private void Awake()
    {
        // When two entries share a name, the later entry's sprite overwrites the earlier one.
        for (int i = 0; i < keysToSprites.Length; i++)
        {
            KeyCodeToSprite pair = keysToSprites[i];

            string name = pair.buttonName;
            if (buttonsToSpritesDictionary.ContainsKey(name))
            {
                buttonsToSpritesDictionary[name] = pair.sprite;
            }
            else
            {
                buttonsToSpritesDictionary.Add(name, pair.sprite);
            }
        }

        for (int i = 0; i < sticksToSprites.Length; i++)
        {
            StickToSprites stick = sticksToSprites[i];
            // Assigning through the indexer also lets a later duplicate stick name replace an
            // earlier one.
            sticksToSpritesDictionary[stick.stickName] = new Pair<Sprite, Sprite>(stick.spriteNegative, stick.spritePositive);
        }
    }

    public override bool IsValidForController(Controller controller)
    {
        if (!base.IsValidForController(controller))
        {
            return false;
        }

        Joystick joystick = controller as Joystick;
        if (joystick == null)
        {
            return false;
        }

        // Null map entries are skipped, and the first matching GUID accepts the controller.
        for (int i = 0; i < joystickMaps.Length; i++)
        {
            HardwareJoystickMap map = joystickMaps[i];
            if (map == null || map.Guid != joystick.hardwareTypeGuid)
            {
                continue;
            }

            return true;
        }

        return false;
    }

    protected override Sprite GetSprite(int playerID, ActionKey key, int category)
    {
        // A null name means the player has no joystick button bound to the action, and the caller
        // then returns null rather than defaultSprite. A bound name with no dictionary entry gets
        // defaultSprite.
        string name = ButtonNameForAction(playerID, key);
        if (name == null)
        {
            return null;
        }
        if (buttonsToSpritesDictionary.ContainsKey(name))
        {
            return buttonsToSpritesDictionary[name];
        }

        return defaultSprite;
    }

    protected string ButtonNameForAction(int playerID, ActionKey actionKey)
    {
        // playerID is 1-based here, while Rewired player indices start at 0.
        Player rewiredPlayer = ReInput.players.GetPlayer(playerID - 1);
        ActionElementMap elementMap = rewiredPlayer.controllers.maps.GetFirstButtonMapWithAction(ControllerType.Joystick, (int)actionKey, false);
        if (elementMap == null)
        {
            return null;
        }
        return elementMap.elementIdentifierName;
    }

    protected override Sprite GetSprite(int playerID, Directions direction, int category)
    {
        // Any failure to resolve a direction sprite falls back to defaultSprite.
        Sprite sprite = SpriteForDirection(playerID, direction, category);
        if (sprite == null)
        {
            return defaultSprite;
        }
        return sprite;
    }

    protected Sprite SpriteForDirection(int playerID, Directions direction, int category)
    {
        Player rewiredPlayer = ReInput.players.GetPlayer(playerID - 1);

        if (rewiredPlayer == null)
        {
            return null;
        }

        ControllerMap map = null;
        // The map of the controller the player used last is preferred, so the glyph matches the
        // device in hand.
        UserInput inputManager = UserInputManager.instance.UserInputForID(playerID, true);
        if (inputManager != null)
        {
            Controller controller = inputManager.LastActiveController() as Controller;
            if (controller != null)
            {
                map = rewiredPlayer.controllers.maps.GetFirstMapInCategory(controller.type, controller.id, category);
            }
        }

        if (map == null)
        {
            // Fallback is the map of joystick id 0 in the requested category.
            map = rewiredPlayer.controllers.maps.GetFirstMapInCategory(ControllerType.Joystick, 0, category);
        }
        if (map == null)
        {
            return null;
        }

        // All four flags together ask for a whole-stick glyph. If no such sprite is found, the
        // search continues below using this combined value as the direction.
        if (direction == (Directions.Left | Directions.Up | Directions.Right | Directions.Down))
        {
            Sprite sprite = SpriteForFullDirection(map);

            if (sprite != null)
            {
                return sprite;
            }
        }

        // In the UI category the in-game direction code is offset by Horizontal_UI to reach the
        // matching UI action.
        ActionElementMap[] maps = map.GetElementMapsWithAction(InputMappings.CodeForInGameDirection(direction) + (category == InputMappings.CategoryUI ? InputMappings.Horizontal_UI : 0));

        // Left and Down read the negative pole; every other value, including the combined four-way
        // value, reads the positive pole.
        Pole pole = (direction == Directions.Left || direction == Directions.Down) ? Pole.Negative : Pole.Positive;
        for (int i = 0; i < maps.Length; i++)
        {
            ActionElementMap axisMap = maps[i];

            // A button counts only when it drives the same pole. An axis counts for either pole,
            // and the pole then picks which stick sprite to return. Names without a dictionary
            // entry let the scan go on to the next element.
            if (axisMap.elementType == ControllerElementType.Button && axisMap.axisContribution == pole)
            {
                if (buttonsToSpritesDictionary.ContainsKey(axisMap.elementIdentifierName))
                {
                    return buttonsToSpritesDictionary[axisMap.elementIdentifierName];
                }
            }
            else if (axisMap.elementType == ControllerElementType.Axis)
            {
                if (sticksToSpritesDictionary.ContainsKey(axisMap.elementIdentifierName))
                {
                    if (pole == Pole.Negative)
                    {
                        return sticksToSpritesDictionary[axisMap.elementIdentifierName].First;
                    }
                    return sticksToSpritesDictionary[axisMap.elementIdentifierName].Second;
                }
            }
        }
        return null;
    }

    protected Sprite SpriteForFullDirection(ControllerMap controllerMap)
    {
        // Only the Left action's elements are searched, so a stick is found through its X axis.
        // The first axis whose name appears in allDirectionSticksToSprites decides the result.
        ActionElementMap[] maps = controllerMap.GetElementMapsWithAction(InputMappings.CodeForInGameDirection(Directions.Left), true);

        for (int i = 0; i < maps.Length; i++)
        {
            ActionElementMap map = maps[i];

            if (map.elementType != ControllerElementType.Axis)
            {
                continue;
            }
            string axisName = map.elementIdentifierName;
            for (int j = 0; j < allDirectionSticksToSprites.Length; j++)
            {
                StickToSprites axisPair = allDirectionSticksToSprites[j];
                if (string.Equals(axisPair.stickName, axisName))
                {
                    Sprite negativeSprite = axisPair.spriteNegative;
                    if (negativeSprite != null)
                    {
                        return negativeSprite;
                    }
                    return axisPair.spritePositive;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Runs from the inspector context menu. Existing entries keep their order and sprites, with
    /// only the first of any duplicate names kept. Names from each hardware map not yet present are
    /// then appended with no sprite.
    /// </summary>
    [ContextMenu("Generate default elements")]
    private void GenerateDefaultElements()
    {
        HashSet<string> existing = new HashSet<string>();
        List<KeyCodeToSprite> elements = new List<KeyCodeToSprite>();

        for (int i = 0; i < keysToSprites.Length; i++)
        {
            KeyCodeToSprite pair = keysToSprites[i];

            string name = pair.buttonName;
            if (existing.Contains(name))
            {
                continue;
            }

            existing.Add(name);
            elements.Add(pair);
        }

        for (int i = 0; i < joystickMaps.Length; i++)
        {
            HardwareJoystickMap joystickMap = joystickMaps[i];

            string[] names;
            int[] ids;
            joystickMap.GetMappableElementIdentifierInfo(out names, out ids);

            // Maps that expose no element identifiers add nothing.
            if (ids == null || ids.Length == 0)
            {
                continue;
            }

            for (int j = 0; j < ids.Length; j++)
            {
                string name = names[j];
                if (existing.Contains(name))
                {
                    continue;
                }

                existing.Add(name);
                KeyCodeToSprite pair = new KeyCodeToSprite();
                pair.buttonName = name;
                elements.Add(pair);
            }
        }

        // Replaces the serialized array only; buttonsToSpritesDictionary is not rebuilt until
        // Awake runs again.
        keysToSprites = elements.ToArray();
    }
}
