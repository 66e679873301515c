using System;
using System.Collections;
using System.IO;
using BepInEx;
using DiskCardGame;
using DrataBex;
using InscryptionAPI.Saves;
using UnityEngine;
using Xunit;

// The tests share the game's singletons, registries and folders, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DrataBex.Tests
{
    /// <summary>Loads the plug-in once per test run into a new game folder, as the loader does.</summary>
    public static class Game
    {
        public static readonly Plugin Plugin = Load();

        private static Plugin Load()
        {
            Paths.GameRootPath = Path.Combine(Path.GetTempPath(), "dratabex-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Paths.GameRootPath);
            return new GameObject("Plugin").AddComponent<Plugin>();
        }

        public static BossSaveState Saved(string region) => ModdedSaveManager.RunState.GetValueAsObject<BossSaveState>(Plugin.GUID, $"RBG{region}BossSave");

        public static void SetChallenge(bool on)
        {
            Assert.NotNull(Plugin);
            AscensionSaveData.Data.activeChallenges.Remove(Plugin.RandomBossesChallenge);
            if (on) AscensionSaveData.Data.activeChallenges.Add(Plugin.RandomBossesChallenge);
            SaveFile.IsAscension = true;
        }

        /// <summary>Runs the action while the image service is out of reach: its stand-in can't write its images.</summary>
        public static void Offline(Action action)
        {
            string temp = Environment.GetEnvironmentVariable("TMPDIR"), blocked = Path.Combine(Paths.GameRootPath, "offline");
            File.WriteAllText(blocked, "");
            Environment.SetEnvironmentVariable("TMPDIR", blocked);
            try { action(); }
            finally { Environment.SetEnvironmentVariable("TMPDIR", temp); }
        }

        public static void Run(IEnumerator routine) => CustomCoroutine.Instance.StartCoroutine(routine);

        /// <summary>What the routine printed, as a player would see it.</summary>
        public static string Printed(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter output = new();
            Console.SetOut(output);
            try { action(); }
            finally { Console.SetOut(console); }
            return output.ToString();
        }
    }
}
