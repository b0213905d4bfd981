using System;
using System.IO;
using System.Linq;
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

        private static StringWriter _log = new StringWriter();

        /// <summary>What the game printed since Start: the plug-in's log and the frames.</summary>
        internal static string Log => _log.ToString();

        internal static Game Start(string? room = null, string? config = null)
        {
            _log = new StringWriter();
            Console.SetOut(_log);
            DestroyRoots(keepPlugin: true);
            Input.SetFrame(Array.Empty<KeyCode>(), 0f, 0f, 0f);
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

        internal static bool RigExists() =>
            Resources.FindObjectsOfTypeAll<GameObject>().Any(g => g.name == "AdvancedFreeCam_Rig");

        internal static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.001f) =>
            Assert.True((expected - actual).magnitude < tolerance, $"expected {expected}, got {actual}");

        internal static void Near(Quaternion expected, Quaternion actual) =>
            Assert.True(Math.Abs(Quaternion.Dot(expected, actual)) > 0.99999f, $"expected {expected}, got {actual}");

        private static void DestroyRoots(bool keepPlugin)
        {
            foreach (GameObject go in Resources.FindObjectsOfTypeAll<GameObject>())
            {
                if (go.transform.parent == null && !(keepPlugin && go.hideFlags == HideFlags.HideAndDontSave))
                    UnityEngine.Object.DestroyImmediate(go);
            }
        }
    }
}
