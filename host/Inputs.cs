// The start's timed player inputs: a text file of lines "<frame> <player> <action> <value>" (an action by its
// ActionKey name or Rewired id; a button is down while its value is over 0.5), or "<frame> click <object>" (the
// click message NGUI sends to a named object), or "<frame> key <KeyCode> <0|1>" (a keyboard key pressed or released),
// or "<frame> pad connect" (a gamepad plugged in).
// Lines starting with '#' are comments.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using Rewired;

namespace Host
{
    public class Inputs
    {
        readonly List<string[]> lines = new List<string[]>();
        /// <summary>The hardware type of the gamepad that "pad connect" plugs in (the one the glyphs know).</summary>
        static readonly System.Guid Gamepad = new System.Guid("5a1ee1c7-0000-4000-8000-000000000360");

        public Inputs(IEnumerable<string> text)
        {
            foreach (string line in text)
            {
                string[] parts = line.Trim().Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length >= 3 && !parts[0].StartsWith("#")) lines.Add(parts);
            }
        }

        public static Inputs FromFile(string path) { return new Inputs(File.ReadAllLines(path)); }

        public void Apply(int frame)
        {
            foreach (string[] parts in lines)
            {
                if (int.Parse(parts[0], CultureInfo.InvariantCulture) != frame) continue;
                if (parts[1] == "click")
                {
                    GameObject target = GameObject.Find(parts[2]);
                    if (target != null) target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
                    else Debug.LogWarning("Inputs: nothing to click named " + parts[2]);
                    continue;
                }
                if (parts[1] == "pad" && parts[2] == "connect")
                {
                    ReInput.ConnectJoystick(Gamepad, new[] { "Left Stick X", "Left Stick Y" },
                        new[] { "A", "B", "X", "Y", "Left Shoulder", "Right Shoulder", "View", "Menu" });
                    continue;
                }
                if (parts[1] == "key")
                {
                    var key = (KeyCode)System.Enum.Parse(typeof(KeyCode), parts[2]);
                    bool down = parts.Length <= 3 || parts[3] != "0";
                    Input.SetKey(key, down);
                    ReInput.SetKey(key, down);
                    continue;
                }
                int player = int.Parse(parts[1], CultureInfo.InvariantCulture);
                if (ReInput.players == null || ReInput.players.GetPlayer(player) == null)
                {
                    Debug.LogWarning("Inputs: no player " + player + " for " + parts[2]);
                    continue;
                }
                float value = parts.Length > 3 ? float.Parse(parts[3], CultureInfo.InvariantCulture) : 1f;
                int action = int.TryParse(parts[2], out int id) ? id : (int)System.Enum.Parse(typeof(ActionKey), parts[2]);
                ReInput.SetButton(player, action, value > 0.5f);
                ReInput.SetAxis(player, action, value);
            }
        }
    }
}
