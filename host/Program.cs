// The start: plays the engine's part for the game in src/ — builds the first scene, runs the frame loop and
// prints the game's log.
using System;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        /// <summary>
        /// Printed to standard error when an argument is not recognised or an option lacks its
        /// value; Main then returns 2 without booting.
        /// </summary>
        const string Usage = "usage: host [frames] [--scene NAME] [--mode GAME_MODE] [--seed N] [--inputs FILE]";

        /// <summary>
        /// Exits with 0 when the engine loop recorded no exceptions, 1 when it did, and 2 on a bad
        /// argument.
        /// </summary>
        public static int Main(string[] args)
        {
            // This is the total run length when no bare number is given. For example, "host 50"
            // runs one frame before the mode click and 49 after.
            int frames = 300;
            string scene = Start.FirstScene;
            string mode = null;
            Inputs inputs = null;
            for (int i = 0; i < args.Length; i++)
            {
                // Any argument that parses as an int sets the frame count, so a later number
                // overrides an earlier one. Option values are consumed by advancing i, so "--seed
                // 7" never reads 7 as frames.
                if (int.TryParse(args[i], out int n)) frames = n;
                else if (args[i] == "--scene" && i + 1 < args.Length) scene = args[++i];
                else if (args[i] == "--mode" && i + 1 < args.Length) mode = args[++i];
                else if (args[i] == "--seed" && i + 1 < args.Length && int.TryParse(args[i + 1], out int seed)) { UnityEngine.Random.InitState(seed); i++; }
                else if (args[i] == "--inputs" && i + 1 < args.Length) inputs = Inputs.FromFile(args[++i]);
                else { Console.Error.WriteLine(Usage); return 2; }
            }
            // The mode click goes between the first frame and the rest. The inputs' frame numbers
            // continue across both Run calls because Run reads them from Time.frameCount.
            Start.Boot(scene);
            Start.Run(1, inputs);
            // An unknown mode name makes Enum.Parse throw. A known mode with no button in the
            // scene only logs a warning, and the run goes on.
            if (mode != null) Menu.ChooseMode((GameMode)Enum.Parse(typeof(GameMode), mode));
            // With frames at 0 this asks for -1 frames and Run's loop does nothing, so at least
            // one frame always runs.
            Start.Run(frames - 1, inputs);
            Application.Quit();
            // The report reads the objects as the last stepped frame left them.
            Report();
            Console.WriteLine("Ran " + Time.frameCount + " frames, game time " + InGameTime.time.ToString("0.00") + " s, scene "
                + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            // Exceptions collected by the engine loop do not stop the run; they only change the
            // exit code to 1.
            return EngineLoop.exceptions.Count == 0 ? 0 : 1;
        }

        /// <summary>What a user would see on screen: the managers that are up and the players in the level.</summary>
        static void Report()
        {
            // Names of the listed types that have at least one live object, printed in the array's
            // order.
            var up = new System.Collections.Generic.List<string>();
            foreach (Type type in new[] { typeof(GameSessionManager), typeof(GameSetupManager), typeof(MissionManager), typeof(TroopManager),
                typeof(CharacterDataManager), typeof(PerksManager), typeof(StatisticsManager), typeof(UserInputManager), typeof(InGameTime), typeof(LevelManager) })
            {
                if (UnityEngine.Object.FindObjectOfType(type) != null) up.Add(type.Name);
            }
            Console.WriteLine("Up: " + string.Join(", ", up));
            if (Time.timeScale != 1f) Console.WriteLine("Time scale " + Time.timeScale);
            foreach (PlayerActionManager player in UnityEngine.Object.FindObjectsOfType<PlayerActionManager>())
            {
                var perks = new System.Collections.Generic.List<string>();
                // Perks are listed only when a perks manager is available. Each granted perk is
                // printed with its level, and IDs with no matching perk are skipped.
                if (PerksManager.instanceAvailable)
                {
                    foreach (PerksManager.PerkLevelInfo info in PerksManager.instance.PerksGrantedToPlayer(player))
                    {
                        GenericPerk perk = PerksManager.instance.GetPerkFromID(info.perkID);
                        if (perk != null) perks.Add(perk.name + " " + info.level);
                    }
                }
                // The weapons he has equipped, with the uses left of those that run out.
                var weapons = new System.Collections.Generic.List<string>();
                CharacterInventory inventory = CharacterInventory.InventoryForPlayerID(player.playerID);
                foreach (ItemOnSale item in inventory.itemsPurchased)
                {
                    if (!(item is WeaponItemOnSale weaponItem) || !inventory.IsItemEquipped(item)) continue;
                    // The weapon's role picks which of the player's three triggerers holds its
                    // clip. Any other role gets no clip, so only the weapon's name is printed.
                    WeaponAttackTriggerer triggerer = weaponItem.role == WeaponItemOnSale.WeaponRole.Basic ? player.basicWeaponTriggerer
                        : weaponItem.role == WeaponItemOnSale.WeaponRole.Secondary ? player.specialWeaponTriggerer
                        : weaponItem.role == WeaponItemOnSale.WeaponRole.Support ? player.supportWeaponTriggerer : null;
                    WeaponClipLoader clip = triggerer != null && triggerer.weapon != null ? triggerer.weapon.clipLoader : null;
                    // Uses are shown only for clips with a positive use count. For example, a
                    // weapon with 3 of 10 uses left prints "Name 3/10".
                    weapons.Add(item.descriptiveName + (clip != null && clip.numberOfUses > 0 ? " " + clip.totalUsesLeft + "/" + clip.numberOfUses : ""));
                }
                // A spree is mentioned only when the component exists, has a player and has its
                // spree enabled.
                PlayerKillingSpree spree = player.GetComponentInChildren<PlayerKillingSpree>();
                Console.WriteLine("Player " + player.playerID + " at " + player.transform.position + ", health "
                    + (player.damageable != null ? player.damageable.health.ToString() : "-") + ", money " + player.money
                    + ", level " + player.currentLevel + (perks.Count > 0 ? ", perks " + string.Join(", ", perks) : "")
                    + (weapons.Count > 0 ? ", weapons " + string.Join(", ", weapons) : "")
                    + (spree != null && spree.player != null && spree.isSpreeEnabled ? ", on a killing spree" : ""));
            }
            if (Camera.main != null) Console.WriteLine("Camera at " + Camera.main.transform.position);
            // Groups are keyed by object name and print in sorted name order, so the output does
            // not depend on the order objects are found.
            var others = new System.Collections.Generic.SortedDictionary<string, System.Collections.Generic.List<Damageable>>();
            foreach (Damageable damageable in UnityEngine.Object.FindObjectsOfType<Damageable>())
            {
                // Anything under a player is skipped, since players were printed above.
                if (damageable.GetComponentInParent<PlayerActionManager>() != null) continue;
                if (!others.ContainsKey(damageable.name)) others[damageable.name] = new System.Collections.Generic.List<Damageable>();
                others[damageable.name].Add(damageable);
            }
            var lines = new System.Collections.Generic.List<string>();
            foreach (var pair in others)
            {
                // A group's count, with the health of those of them that are hurt.
                var hurt = pair.Value.FindAll(d => d.health < d.initialHealth).ConvertAll(d => d.health.ToString());
                // A lone object prints its health, while a group prints its count plus the health
                // of hurt members only. For example, three "Crate"s with one at 40 of 100 print
                // "Crate x3 (hurt: health 40)".
                lines.Add(pair.Key + (pair.Value.Count == 1 ? " health " + pair.Value[0].health
                    : " x" + pair.Value.Count + (hurt.Count > 0 ? " (hurt: health " + string.Join(", ", hurt) + ")" : "")));
            }
            if (lines.Count > 0) Console.WriteLine("Others: " + string.Join(", ", lines));
            // The districts of the level's hives: infested (with the time left), lost, or free (never infested, or saved).
            var districts = new System.Collections.Generic.List<string>();
            // Only damageables carrying a hive count here. A hive with no infested district, or
            // with no infestation manager available, prints as free.
            foreach (Damageable damageable in UnityEngine.Object.FindObjectsOfType<Damageable>())
            {
                EnemyHive hive = damageable.GetComponent<EnemyHive>();
                if (hive == null) continue;
                InfestedDistrict district = InfestationManager.instanceAvailable ? InfestationManager.instance.InfestedDistrictForZipCode(hive.zipCode,
                    GameSessionManager.instance.AreaIDForPosition(hive.transform.position), false) : null;
                districts.Add(hive.zipCode + (district == null ? " free" : district.isLost ? " lost" : " infested, " + district.secondsLeft.ToString("0") + " s left"));
            }
            if (districts.Count > 0) Console.WriteLine("Districts: " + string.Join(", ", districts));
            if (LevelManager.instanceAvailable)
            {
                LevelManager level = LevelManager.instance;
                // The result is appended only once the level has ended.
                Console.WriteLine("Level: " + level.state + (level.isEnded ? ", result " + level.result : ""));
            }
            // Each stack's HUD and the screen on its top: the in-game UI's stack and a level's own (the hospital's patients).
            foreach (UIStack uiStack in UnityEngine.Object.FindObjectsOfType<UIStack>())
            {
                Transform stack = uiStack.transform;
                // The first of the stack's initial screens, else its first child that shows something: the stack's object
                // may hold parts of the level too.
                GameObject[] initial = uiStack.initialUIPrefabs;
                // Instantiated prefabs carry the "(Clone)" suffix, so the first initial screen is
                // looked up under that name among the stack's direct children.
                Transform first = initial.Length > 0 ? stack.Find(initial[0].name + "(Clone)") : null;
                // Runs only when no initial screen was found, and stops at the first child that
                // holds an NGUI widget or a UI canvas, inactive ones included.
                for (int i = 0; first == null && i < stack.childCount; i++)
                {
                    Transform child = stack.GetChild(i);
                    if (child.GetComponentInChildren<UIWidget>(true) != null || child.GetComponentInChildren<Canvas>(true) != null) first = child;
                }
                GameObject hud = first != null ? first.gameObject : null;
                if (hud != null) Console.WriteLine("HUD " + Screen(hud));
                GameObject top = uiStack.currentUI;
                // The top screen gets its own line only when it differs from the HUD, so a stack
                // showing just its HUD prints one line.
                if (top != null && top != hud) Console.WriteLine("Screen " + Screen(top));
            }
            // Screens shown outside the stacks, such as a mission's description on the map or its intro.
            foreach (GameObject root in UnityEngine.Object.FindObjectsOfType<GameObject>())
            {
                // Keeps root objects that carry a widget or canvas themselves and are not stacks,
                // since stacks were reported above.
                if (root.transform.parent != null || root.GetComponent<UIStack>() != null
                    || (root.GetComponent<UIWidget>() == null && root.GetComponent<Canvas>() == null)) continue;
                string screen = Screen(root);
                // A screen with no visible text ends in ": " and is left out.
                if (!screen.EndsWith(": ")) Console.WriteLine("Screen " + screen);
            }
        }

        /// <summary>A screen's name and the text of its visible labels, as a player reads them.</summary>
        static string Screen(GameObject screen)
        {
            var texts = new System.Collections.Generic.List<string>();
            foreach (Component c in screen.GetComponentsInChildren<Component>())
            {
                // Each label kind counts only while shown: NGUI's visibility test for UILabel, and
                // active-and-enabled for uGUI and TextMesh Pro text.
                string text = c is UILabel label ? (label.isVisible ? label.text : null)
                    : c is UnityEngine.UI.Text uiText ? (uiText.isActiveAndEnabled ? uiText.text : null)
                    : c is TMPro.TMP_Text tmp && tmp.isActiveAndEnabled ? tmp.text : null;
                // Newlines become spaces so each screen stays on one output line.
                if (!string.IsNullOrEmpty(text)) texts.Add(text.Replace("\n", " ").Trim());
            }
            // For example, a screen named "Pause" with visible labels "Paused" and "Resume" gives
            // "Pause: Paused | Resume".
            return screen.name + ": " + string.Join(" | ", texts);
        }
    }
}
