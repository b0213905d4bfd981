/*
 * Turns a fresh copy of a player avatar's visuals into an inert, posed display figure.
 * PrepareCloneAsGhost runs its steps in a fixed order. It reactivates the mesh parent and freezes
 * the animator at the end of the Crawl state. It disables every script and particle system and
 * leaves only lights named "eye light" on. Finally, it shows only a whitelist of body, head and
 * eye renderers, each without shadows and passed to FreeCamGhostMaterialTuner.
 */
using UnityEngine;

namespace AdvancedFreeCam.Ghost
{
    internal static class FreeCamGhostVisualBuilder
    {
        private const string CrawlStateName = "Crawl";
        private const float CrawlNormalizedTime = 1f;

        internal static void PrepareCloneAsGhost(GameObject root)
        {
            // An inactive meshParent would hide every renderer beneath it, whatever
            // ConfigureRenderers later sets.
            EnsureVisualRootVisible(root);

            ApplyAnimatorPose(root);
            DisableCloneBehaviours(root);
            ConfigureLights(root);
            ConfigureRenderers(root);
        }

        private static void EnsureVisualRootVisible(GameObject root)
        {
            PlayerAvatarVisuals visuals = root.GetComponent<PlayerAvatarVisuals>();
            if (visuals == null)
            {
                return;
            }

            if (visuals.meshParent != null)
            {
                visuals.meshParent.SetActive(true);
            }
        }

        private static void ApplyAnimatorPose(GameObject root)
        {
            Animator animator = root.GetComponent<Animator>();
            if (animator == null)
            {
                AdvancedFreeCam.Logger.LogWarning("[Ghost] Animator が見つかりません。");
                return;
            }

            // The state is looked up on layer 0 only. If it is missing, the clone keeps whatever
            // pose it was copied in.
            int crawlHash = Animator.StringToHash(CrawlStateName);
            if (!animator.HasState(0, crawlHash))
            {
                AdvancedFreeCam.Logger.LogWarning("[Ghost] Animator State が見つかりません: Crawl");
                return;
            }

            animator.enabled = true;
            animator.speed = 1f;
            // A normalized time of 1 jumps straight to the end of the Crawl state.
            animator.Play(crawlHash, 0, CrawlNormalizedTime);
            // The two manual updates evaluate the pose now instead of waiting for the next
            // animator pass. Setting speed to 0 then holds the pose, since the Animator is not a
            // MonoBehaviour and stays enabled through DisableCloneBehaviours.
            animator.Update(0f);
            animator.Update(0.01f);
            animator.speed = 0f;
        }

        private static void DisableCloneBehaviours(GameObject root)
        {
            // Passing true includes inactive children, so scripts on currently hidden objects are
            // disabled too and cannot run if those objects activate later.
            MonoBehaviour[] behaviours = root.GetComponentsInChildren<MonoBehaviour>(true);
            foreach (MonoBehaviour behaviour in behaviours)
            {
                behaviour.enabled = false;
            }

            ParticleSystem[] particles = root.GetComponentsInChildren<ParticleSystem>(true);
            foreach (ParticleSystem particle in particles)
            {
                ParticleSystem.EmissionModule emission = particle.emission;
                emission.enabled = false;
                // Turning emission off alone would leave live particles on screen.
                // StopEmittingAndClear removes them, and deactivating the object stops the system
                // from being restarted through its own object.
                particle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                particle.gameObject.SetActive(false);
            }
        }

        private static void ConfigureLights(GameObject root)
        {
            Light[] lights = root.GetComponentsInChildren<Light>(true);
            foreach (Light light in lights)
            {
                // Names are lower-cased before comparing, so "Eye Light" also matches. Only an
                // exact match stays lit, and every other light is switched off.
                string objName = light.gameObject.name.ToLowerInvariant();

                if (objName == "eye light")
                {
                    light.enabled = true;
                    continue;
                }

                light.enabled = false;
            }
        }

        private static void ConfigureRenderers(GameObject root)
        {
            Renderer[] renderers = root.GetComponentsInChildren<Renderer>(true);

            foreach (Renderer renderer in renderers)
            {
                string objName = renderer.gameObject.name.ToLowerInvariant();
                bool shouldShow = ShouldShowRenderer(objName);

                // Every renderer gets an explicit state, so whitelisted parts that were hidden on
                // the source become visible and all other parts are hidden.
                renderer.enabled = shouldShow;

                if (shouldShow)
                {
                    renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    renderer.receiveShadows = false;
                    FreeCamGhostMaterialTuner.ApplyGhostLook(renderer);
                }
            }
        }

        /// <summary>
        /// Matches exact names only. The explicit false branches return the same result as the
        /// final fallthrough, so only the twelve names returning true are ever shown. An unlisted
        /// name such as "mesh_body_mid" stays hidden.
        /// </summary>
        private static bool ShouldShowRenderer(string objectName)
        {
            // 体
            if (objectName == "mesh_body_bot")
                return true;
            if (objectName == "mesh_body_top_sphere")
                return true;

            if (objectName == "mesh_body_top_flat")
                return true;

            // 頭
            if (objectName == "mesh_head_bot_sphere")
                return true;

            if (objectName == "mesh_head_bot_flat")
                return true;

            if (objectName == "mesh_head_top")
                return true;

            // 目とはっきり分かっているもの
            if (objectName == "mesh_eye_l")
                return true;

            if (objectName == "mesh_eye_r")
                return true;

            if (objectName == "mesh_pupil_l")
                return true;

            if (objectName == "mesh_pupil_r")
                return true;

            if (objectName == "eyelid_upper")
                return true;

            if (objectName == "eyelid_lower")
                return true;

            // 腕パーツ
            if (objectName == "mesh_arm_l")
                return false;

            if (objectName == "mesh_arm_r")
                return false;

            // 脚パーツ
            if (objectName == "mesh_leg_l")
                return false;

            if (objectName == "mesh_leg_r")
                return false;

            // HP表示
            if (objectName.Contains("mesh_health"))
                return false;

            // 背中リング
            if (objectName == "wing mesh")
                return false;

            // 王冠
            if (objectName == "arenacrown")
                return false;

            // 掴みUI
            if (objectName.Contains("mesh_grabber"))
                return false;

            // 不明なオーブ球
            if (objectName.Contains("orb sphere"))
                return false;

            return false;
        }
    }
}
