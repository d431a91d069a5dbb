using System;
using System.IO;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>Starts the game through the host's start, with its own save folder, as a new player would.</summary>
    public static class GameRun
    {
        /// <summary>Boots the game at the given scene (the first scene by default) with an empty save folder and a fixed
        /// random seed, and runs a frame.</summary>
        public static void Boot(string scene = global::Host.Start.FirstScene, int seed = 12345)
        {
            string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", data);
            Reboot(scene, seed);
        }

        /// <summary>Boots again as a new process would, keeping the save folder of the last boot.</summary>
        public static void Reboot(string scene = global::Host.Start.FirstScene, int seed = 12345)
        {
            EngineLoop.Reset();
            FreshStatics.Restore();
            UnityEngine.Random.InitState(seed);
            // The game's finalizers (prefs, pools, intermissions) run when the collector gets to them: let the last
            // run's finish now rather than in the middle of this one.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            global::Host.Start.Boot(scene);
            Frames(1);
        }

        /// <summary>Runs the host's start with these arguments as `dotnet run --project host -- …` does, in a new save
        /// folder; returns what it printed. An argument naming a file of Resources is given its path beside the build.</summary>
        public static string RunHost(params string[] args)
        {
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N")));
            FreshStatics.Restore();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            string[] paths = Array.ConvertAll(args, a => a.EndsWith(".txt") ? Path.Combine(AppContext.BaseDirectory, "Resources", a) : a);
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Xunit.Assert.Equal(0, global::Host.Program.Main(paths));
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>An input file of Resources, as the host's --inputs reads it.</summary>
        public static global::Host.Inputs Inputs(string resource)
        {
            return global::Host.Inputs.FromFile(Path.Combine(AppContext.BaseDirectory, "Resources", resource));
        }

        public static void Frames(int count) { global::Host.Start.Run(count); }

        /// <summary>Runs frames until the condition holds; fails the test when it never does.</summary>
        public static void Until(Func<bool> condition, int maxFrames = 600)
        {
            if (!EngineLoop.RunUntil(condition, maxFrames)) throw new Xunit.Sdk.XunitException("condition not reached in " + maxFrames + " frames");
        }

        /// <summary>A player (by Rewired id) presses and releases a button.</summary>
        public static void Press(int player, ActionKey key)
        {
            Rewired.ReInput.SetButton(player, (int)key, true);
            Frames(2);
            Rewired.ReInput.SetButton(player, (int)key, false);
            Frames(2);
        }

        /// <summary>The click message NGUI sends to a named object.</summary>
        public static void Click(string objectName)
        {
            GameObject target = GameObject.Find(objectName);
            if (target == null) throw new Xunit.Sdk.XunitException("nothing to click named " + objectName);
            target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        }
    }
}
