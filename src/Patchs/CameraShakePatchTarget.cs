/*
 * Picks the CameraShake.Shake overload to patch, preferring three float parameters over two, and
 * throws MissingMethodException when neither is declared.
 */
using System;
using System.Reflection;
using HarmonyLib;

namespace AdvancedFreeCam.Patchs;

internal static class CameraShakePatchTarget
{
    internal static MethodBase Resolve()
    {
        return AccessTools.DeclaredMethod(typeof(CameraShake), "Shake", new[] { typeof(float), typeof(float), typeof(float) })
            ?? AccessTools.DeclaredMethod(typeof(CameraShake), "Shake", new[] { typeof(float), typeof(float) })
            ?? throw new MissingMethodException("CameraShake", "Shake");
    }
}
