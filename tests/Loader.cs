using System.IO;
using AdvancedFreeCam.Ghost;
using HarmonyLib;
using Host;
using UnityEngine;
using Xunit;

// The plug-in and the stand-ins hold process-wide state, as one game process does.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AdvancedFreeCam.Tests
{
    /// <summary>
    /// Starts the example host in a folder of its own, after the previous test's game has been
    /// ended: its level goes, its plug-in sees that on one more frame and cleans up, then it goes.
    /// </summary>
    internal static class Loader
    {
        internal const string Guid = "Brimenix.AdvancedFreeCam";

        internal static string ConfigPath => Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", Guid + ".cfg");

        internal static Game Start(string? room = null, string? config = null)
        {
            DestroyRoots(keepPlugin: true);
            PlayerLoop.RunFrame(Game.FrameTime);
            DestroyRoots(keepPlugin: false);
            FreeCamGhostRegistry.ClearAll();
            new Harmony(Guid).UnpatchAll(Guid);

            string folder = Path.Combine(Path.GetTempPath(), "afc-tests", Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
            if (config != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath)!);
                File.WriteAllText(ConfigPath, config);
            }

            return Game.Start(room);
        }

        private static void DestroyRoots(bool keepPlugin)
        {
            foreach (GameObject go in Resources.FindObjectsOfTypeAll<GameObject>())
            {
                if (go.transform.parent == null && !(keepPlugin && go.hideFlags == HideFlags.HideAndDontSave))
                    Object.DestroyImmediate(go);
            }
        }
    }
}
