/*
 * Holds poses as lists of named local transforms. The crawl pose is built on the first read of
 * Crawl and cached in a static field, so every later read returns the same instance.
 * FreeCamGhostPoseApplier consumes its nodes and matches them to transforms by exact name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AdvancedFreeCam.Ghost;

internal sealed class FreeCamGhostPoseNode
{
    /// <summary>
    /// Must equal the target transform's name exactly, because the applier compares names with ==.
    /// </summary>
    public string Name = "";
    public Vector3 LocalPosition;
    public Quaternion LocalRotation;
    public Vector3 LocalScale;
}

internal sealed class FreeCamGhostPoseData
{
    /// <summary>
    /// Readonly only fixes the list reference; the list can still be changed, and a change to the
    /// cached Crawl pose reaches every later reader.
    /// </summary>
    public readonly List<FreeCamGhostPoseNode> Nodes = new();
}

internal static class FreeCamGhostPoseLibrary
{
    private static FreeCamGhostPoseData? _crawl;

    internal static FreeCamGhostPoseData Crawl =>
        _crawl ?? (_crawl = BuildCrawl());

    private static FreeCamGhostPoseData BuildCrawl()
    {
        FreeCamGhostPoseData pose = new();

        // Only this node is scaled, uniformly to 0.9. All nodes use identity rotation, and the
        // three body and head nodes that follow are moved down along their local y axis.
        Add(pose,
            "ANIM BOT",
            Vector3.zero,
            Quaternion.identity,
            new Vector3(0.900000f, 0.900000f, 0.900000f));

        Add(pose,
            "ANIM BODY BOT",
            new Vector3(0.000000f, -0.507000f, 0.000000f),
            Quaternion.identity,
            Vector3.one);

        Add(pose,
            "ANIM BODY TOP",
            new Vector3(0.000000f, -0.289000f, 0.000000f),
            Quaternion.identity,
            Vector3.one);

        Add(pose,
            "ANIM HEAD BOT",
            new Vector3(0.000000f, -0.358802f, 0.000000f),
            Quaternion.identity,
            Vector3.one);

        // Zero-position nodes are not left alone: they are reset to their parent's origin.
        Add(pose,
            "ANIM HEAD TOP",
            Vector3.zero,
            Quaternion.identity,
            Vector3.one);

        Add(pose,
            "ANIM EYE LEFT",
            Vector3.zero,
            Quaternion.identity,
            Vector3.one);

        Add(pose,
            "ANIM EYE RIGHT",
            Vector3.zero,
            Quaternion.identity,
            Vector3.one);

        return pose;
    }

    private static void Add(
        FreeCamGhostPoseData pose,
        string name,
        Vector3 localPosition,
        Quaternion localRotation,
        Vector3 localScale)
    {
        pose.Nodes.Add(new FreeCamGhostPoseNode
        {
            Name = name,
            LocalPosition = localPosition,
            LocalRotation = localRotation,
            LocalScale = localScale
        });
    }
}
