/*
 * Holds one prepared ghost copy of the local player's visuals, which other code clones on demand.
 * RequestRebuild arms a frame countdown. Tick, called per frame, counts it down only during a
 * level, arena, shop or recording run while the local avatar exists, is not disabled and has
 * visuals. When the countdown ends, Tick rebuilds once and disarms. InstantiateLocalCache hands
 * out active copies parented under a given transform, and ClearLocalCache destroys the stored
 * template.
 */
using UnityEngine;

namespace AdvancedFreeCam.Ghost
{
    internal static class FreeCamGhostVisualCache
    {
        private static GameObject? _localCachedVisual;
        private static bool _rebuildRequested = false;
        private static int _waitFrames = 0;

        internal static bool HasLocalCache => (_localCachedVisual != null);

        /// <summary>
        /// A repeated request restarts the countdown from the new waitFrames. A value of 0 rebuilds
        /// on the first eligible tick.
        /// </summary>
        internal static void RequestRebuild(int waitFrames = 10)
        {
            _rebuildRequested = true;
            _waitFrames = waitFrames;
        }

        internal static void Tick()
        {
            if (!_rebuildRequested) return;

            if (!CanBuildNow()) return;

            // Frames where CanBuildNow fails do not use up the wait. With waitFrames 10, the
            // rebuild happens on the eleventh eligible tick.
            if (_waitFrames > 0)
            {
                _waitFrames--;
                return;
            }

            RebuildLocalCache();

            _rebuildRequested = false;
        }

        internal static void RebuildLocalCache()
        {
            if (PlayerAvatar.instance == null) return;
            if (PlayerAvatar.instance.playerAvatarVisuals == null) return;

            PlayerAvatar avatar = PlayerAvatar.instance;

            GameObject source = avatar.playerAvatarVisuals.gameObject;

            // The old template is destroyed before being replaced, so only one template is ever
            // referenced.
            ClearLocalCache();
            GameObject clone = Object.Instantiate(source);

            FreeCamGhostVisualBuilder.PrepareCloneAsGhost(clone);

            _localCachedVisual = clone;

            AdvancedFreeCam.Logger.LogInfo("[GhostCache] Rebuilt local cache.");
        }

        internal static GameObject? InstantiateLocalCache(Transform parent)
        {
            if (_localCachedVisual == null)
            {
                return null;
            }

            GameObject copy = Object.Instantiate(
                _localCachedVisual,
                parent
            );

            // Copies are activated explicitly, so they show up even if the template object is
            // inactive.
            copy.SetActive(true);

            return copy;
        }

        internal static void ClearLocalCache()
        {
            if (_localCachedVisual != null)
            {
                Object.Destroy(_localCachedVisual);
                _localCachedVisual = null;
            }
        }

        /// <summary>
        /// While any of these checks fails, a pending rebuild simply waits.
        /// </summary>
        private static bool CanBuildNow()
        {
            if (!SemiFunc.RunIsLevel() &&
                !SemiFunc.RunIsArena() &&
                !SemiFunc.RunIsShop() &&
                !SemiFunc.RunIsRecording())
            {
                return false;
            }

            if (PlayerAvatar.instance == null)
            {
                return false;
            }

            if (PlayerAvatar.instance.isDisabled)
            {
                return false;
            }

            if (PlayerAvatar.instance.playerAvatarVisuals == null)
            {
                return false;
            }

            return true;
        }
    }
}
