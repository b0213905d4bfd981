/*
 * Gives a renderer a translucent, bluish, glowing look by cloning each of its materials and
 * editing the clones. Each non-null slot's clone is tinted, given emission if its shader exposes
 * _EmissionColor, and switched to transparent if it has a _Surface property. The clones then
 * replace the renderer's whole material array. Every step checks for its shader properties first,
 * so materials without them keep those settings unchanged.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace AdvancedFreeCam.Ghost;

internal static class FreeCamGhostMaterialTuner
{
    private static readonly Color BaseTint =
        new Color(0.78f, 0.90f, 1.00f, 0.72f);

    private static readonly Color EmissionTint =
        new Color(0.25f, 0.55f, 0.90f, 1.00f);

    private const float EmissionIntensity = 1.8f;

    internal static void ApplyGhostLook(Renderer renderer)
    {
        if (renderer == null)
            return;

        // Reading renderer.sharedMaterials creates no instances; each slot is cloned below, so
        // shared material assets are not edited.
        Material[] materials = renderer.sharedMaterials;

        // Slots whose original is null stay null, so slot indices still line up with the
        // renderer's submeshes.
        Material[] replacement = new Material[materials.Length];

        for (int i = 0; i < materials.Length; i++)
        {
            Material original = materials[i];

            if (original == null)
                continue;

            Material clone = new(original);

            ApplyBaseColor(clone);
            ApplyEmission(clone, renderer);
            ApplyTransparency(clone);

            replacement[i] = clone;
        }

        renderer.materials = replacement;
    }

    private static void ApplyBaseColor(Material mat)
    {
        // Both _Color and _BaseColor are handled the same way, because a shader may expose either
        // or both. For example, a red (1, 0, 0) lerped 0.45 toward the tint becomes about (0.901,
        // 0.405, 0.45), with alpha forced to 0.72.
        if (mat.HasProperty("_Color"))
        {
            Color original = mat.GetColor("_Color");

            Color tinted =
                Color.Lerp(original, BaseTint, 0.45f);

            // keep alpha controlled by transparency mode
            tinted.a = BaseTint.a;

            mat.SetColor("_Color", tinted);
        }

        if (mat.HasProperty("_BaseColor"))
        {
            Color original = mat.GetColor("_BaseColor");

            Color tinted =
                Color.Lerp(original, BaseTint, 0.45f);

            tinted.a = BaseTint.a;

            mat.SetColor("_BaseColor", tinted);
        }
    }

    private static void ApplyEmission(Material mat, Renderer renderer)
    {
        if (!mat.HasProperty("_EmissionColor"))
            return;

        // Setting the color alone does not turn emission on in shaders that gate it behind the
        // _EMISSION keyword.
        mat.EnableKeyword("_EMISSION");

        mat.SetColor(
            "_EmissionColor",
            EmissionTint);

        // Also reports the emissive color to the global illumination system for this renderer.
        DynamicGI.SetEmissive(
            renderer,
            EmissionTint);
    }

    /// <summary>
    /// Only materials with a _Surface property are made transparent; the rest stay opaque. If an
    /// exception is thrown, it is logged and the clone is still assigned with whatever was set
    /// before the failure.
    /// </summary>
    private static void ApplyTransparency(Material mat)
    {
        if (mat.HasProperty("_Surface"))
        {
            try
            {
                mat.SetFloat("_Surface", 1f);
                // The surface type alone does not switch the pass: alpha blending, no depth
                // writes, the transparent keyword and queue make the ghost translucent.
                mat.SetFloat("_SrcBlend", (float)BlendMode.SrcAlpha);
                mat.SetFloat("_DstBlend", (float)BlendMode.OneMinusSrcAlpha);
                mat.SetFloat("_ZWrite", 0f);
                mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
                mat.renderQueue = (int)RenderQueue.Transparent;
            }
            catch (System.Exception exc)
            {
                AdvancedFreeCam.Logger.LogWarning($"Ghost transparency failed: {exc}");
            }
        }
    }
}
