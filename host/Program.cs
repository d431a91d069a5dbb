// The start: plays the engine's part for the game in src/ — builds the first scene, runs the frame loop and
// prints the game's log.
using System;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int frames = 300;
            for (int i = 0; i < args.Length; i++)
            {
                if (int.TryParse(args[i], out int n)) frames = n;
            }
            Start.Boot();
            Start.Run(frames);
            Console.WriteLine("Ran " + UnityEngine.Time.frameCount + " frames, game time " + InGameTime.time.ToString("0.00") + " s");
            return 0;
        }
    }
}
