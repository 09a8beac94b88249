// The host's part, as the mod loader and the game play it: the loader's config folder, the plug-in
// created and woken, the game's content loaded, a run started, then each typed line to the console.
using System.IO;
using System.Linq;
using BepInEx;
using RoR2;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Starts the plug-in (with the RiskOfOptions stand-in loaded first if asked) and the game
        /// around it, up to a running run.
        /// </summary>
        public static void Start(bool riskOfOptions)
        {
            Directory.CreateDirectory(Paths.ConfigPath);
            if (riskOfOptions)
                new GameObject("RiskOfOptions").AddComponent<RiskOfOptions.RiskOfOptionsPlugin>();
            new GameObject("BepInEx_Manager").AddComponent<ItemBlacklist.ItemBlacklist>();
            RoR2Application.Load();
            new GameObject("Run").AddComponent<Run>();
        }

        public static void Main(string[] args)
        {
            Start(args.Contains("--riskofoptions"));
            string line;
            while ((line = System.Console.ReadLine()) != null)
                RoR2.Console.SubmitCmd(null, line);
        }
    }
}
