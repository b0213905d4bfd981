/*
 * Copies a stored pose onto a hierarchy. Each node is matched by name anywhere under root through
 * a depth-first search, and its local position, rotation and scale are overwritten. Nodes with no
 * match are logged and skipped, and the counts of applied and missed nodes are logged at the end.
 */
using UnityEngine;

namespace AdvancedFreeCam.Ghost;

internal static class FreeCamGhostPoseApplier
{
    internal static void Apply(GameObject root, FreeCamGhostPoseData pose)
    {
        int applied = 0;
        int missed = 0;

        foreach (FreeCamGhostPoseNode node in pose.Nodes)
        {
            Transform? target = FindDeepChild(root.transform, node.Name);

            if (target == null)
            {
                missed++;
                AdvancedFreeCam.Logger.LogWarning(
                    $"[GhostPose] Missing node: {node.Name}");
                continue;
            }

            target.localPosition = node.LocalPosition;
            target.localRotation = node.LocalRotation;
            target.localScale = node.LocalScale;

            applied++;
        }

        AdvancedFreeCam.Logger.LogInfo(
            $"[GhostPose] Applied={applied}, Missed={missed}");
    }

    /// <summary>
    /// Checks the parent itself first, then its children in order, returning the first match. If
    /// several transforms share a name, the earliest one found is used.
    /// </summary>
    private static Transform? FindDeepChild(Transform parent, string targetName)
    {
        if (parent.name == targetName)
            return parent;

        foreach (Transform child in parent)
        {
            Transform? found = FindDeepChild(child, targetName);

            if (found != null)
                return found;
        }

        return null;
    }
}
