/*
 * Photo mode saves the current fog, main-camera far clip, shadow distance, LOD bias, maximum LOD
 * level and ambient light. It then overrides them for long-range rendering, hides HUD, spectate UI
 * and the flashlight, and can brighten ambient light as night vision. Tick reapplies all of this
 * each frame while enabled; LateTick reapplies only the render values. Disable and
 * ForceReset(false) write back every value whose saved flag is set, show UI again and release
 * cached references. ForceReset(true) only clears flags and references.
 */
using System.Collections.Generic;
using AdvancedFreeCam.Config;
using UnityEngine;

namespace AdvancedFreeCam.Core
{
    internal static class FreeCamPhotoMode
    {
        private static bool _enabled;
        /// <summary>
        /// Objects this class deactivated. RestorePhotoModeUI reactivates and clears them;
        /// ResetCachedReferences clears them without reactivating.
        /// </summary>
        private static readonly List<GameObject> _disabledMenuPlayerListedObjects = new List<GameObject>();

        private static bool _savedFog;
        /// <summary>
        /// Each saved value has a flag, so a restore writes only values captured since the last
        /// ClearSavedFlags.
        /// </summary>
        private static bool _fogSaved;

        private static float _savedFarClipPlane;
        /// <summary>
        /// False when no camera was found at save time, so the far clip is never restored from a
        /// stale value.
        /// </summary>
        private static bool _farClipSaved;

        private static float _savedShadowDistance;
        private static bool _shadowDistanceSaved;

        private static float _savedLodBias;
        private static bool _lodBiasSaved;

        private static int _savedMaximumLodLevel;
        private static bool _maximumLodLevelSaved;

        private static Color _savedAmbientLight;
        private static bool _ambientLightSaved;

        /// <summary>
        /// Found lazily by CacheUIReferences and set back to null by ResetCachedReferences.
        /// </summary>
        private static MenuSpectateList _menuSpectateList;
        private static SpectateHeadUI _spectateHeadUI;
        private static SpectateNameUI _spectateNameUI;

        // --- 増量値 ---
        private const float PhotoModeFarClipPlane = 500f;
        /// <summary>
        /// These replace the scene's values while enabled. The LOD bias only ever raises the
        /// current bias, never lowers it.
        /// </summary>
        private const float PhotoModeShadowDistance = 300f;
        private const float PhotoModeLodBias = 3f;
        private const int PhotoModeMaximumLodLevel = 0;

        internal static bool IsEnabled => _enabled;

        internal static void Toggle()
        {
            if (_enabled)
                Disable();
            else
                Enable();
        }
        /// <summary>
        /// Unlike Tick, this leaves UI and flashlight untouched.
        /// </summary>
        internal static void LateTick()
        {
            if (!IsEnabled)
                return;

            ApplyPhotoModeValues();
            ApplyNightVision();
        }
        /// <summary>
        /// Values are saved before ApplyPhotoModeValues overwrites them, and UI references are
        /// cached before HidePhotoModeUI needs them.
        /// </summary>
        internal static void Enable()
        {
            if (_enabled)
                return;

            _enabled = true;

            SaveCurrentValues();
            CacheUIReferences();

            ApplyPhotoModeValues();
            ApplyNightVision();
            HidePhotoModeUI();
            HidePhotoModeEquipment();

            AdvancedFreeCam.Logger.LogInfo("FreeCam PhotoMode Enabled");
        }

        internal static void Disable()
        {
            if (!_enabled)
                return;

            _enabled = false;

            // Flags are cleared right after restoring, so a later RestoreSavedValues call in the
            // same teardown writes nothing.
            RestoreSavedValues();
            ClearSavedFlags();
            RestorePhotoModeUI();
            RestorePhotoModeEquipment();
            ResetCachedReferences();

            AdvancedFreeCam.Logger.LogInfo("FreeCam PhotoMode Disabled");
        }

        /// <summary>
        /// FreeCam 終了・別レベル遷移時の安全クリーンアップ
        /// </summary>
        internal static void ForceReset(bool isChangeLevel = false)
        {
            // The enabled flag drops first, whatever the previous state. This lets the
            // UIShowSpectate prefix pass the call made in RestorePhotoModeUI.
            _enabled = false;

            // On a level change, saved values are discarded rather than written back, and hidden
            // list objects are forgotten without being reactivated.
            if (isChangeLevel)
            {
                ClearSavedFlags();
                ResetCachedReferences();
                return;
            }

            RestoreSavedValues();
            ClearSavedFlags();
            RestorePhotoModeUI();
            RestorePhotoModeEquipment();
            ResetCachedReferences();
        }

        /// <summary>
        /// 毎フレーム維持処理
        /// </summary>
        internal static void Tick()
        {
            // Re-hiding every frame also deactivates list objects that appeared after Enable and
            // hides UI the game has shown again.
            if (!_enabled)
                return;

            ApplyPhotoModeValues();
            ApplyNightVision();
            HidePhotoModeUI();
            HidePhotoModeEquipment();
        }

        /// <summary>
        /// Called after an Alt+wheel change, so the new strength shows at once without reapplying
        /// the other settings.
        /// </summary>
        internal static void ApplyNightVisionOnly()
        {
            if (!_enabled)
                return;

            ApplyNightVision();
        }

        private static void SaveCurrentValues()
        {
            _savedFog = RenderSettings.fog;
            _fogSaved = true;

            Camera cam = GetMainCamera();
            if (cam != null)
            {
                _savedFarClipPlane = cam.farClipPlane;
                _farClipSaved = true;
            }
            else
            {
                _farClipSaved = false;
            }

            _savedShadowDistance = QualitySettings.shadowDistance;
            _shadowDistanceSaved = true;

            _savedLodBias = QualitySettings.lodBias;
            _lodBiasSaved = true;

            _savedMaximumLodLevel = QualitySettings.maximumLODLevel;
            _maximumLodLevelSaved = true;

            _savedAmbientLight = RenderSettings.ambientLight;
            _ambientLightSaved = true;
        }

        /// <summary>
        /// Fog off, far clip 500 and shadow distance 300. The LOD bias becomes at least 3: 1.5
        /// turns into 3, while 4 stays 4.
        /// </summary>
        private static void ApplyPhotoModeValues()
        {
            Camera cam = GetMainCamera();

            RenderSettings.fog = false;

            // カメラ描画距離を広げる
            if (cam != null)
                cam.farClipPlane = PhotoModeFarClipPlane;
            

            // 影距離を広げる
            QualitySettings.shadowDistance = PhotoModeShadowDistance;

            // LOD を下げてなるべく遠景を描画させる
            QualitySettings.lodBias = Mathf.Max(QualitySettings.lodBias, PhotoModeLodBias);
            QualitySettings.maximumLODLevel = PhotoModeMaximumLodLevel;
        }

        /// <summary>
        /// The config value is clamped to 0–100, and at 0 the ambient light is not written.
        /// Example: strength 50 gives t 0.5, so a saved RGB of 0.2 each becomes halfway to 2, which
        /// is 1.1.
        /// </summary>
        private static void ApplyNightVision()
        {
            float nightVision = Mathf.Clamp(FreeCamLocalConfig.GetPhotoModeNightVision(), 0f, 100f);
            if (nightVision <= 0.001f)
                return;

            float t = Mathf.Clamp01(nightVision / 100f);

            Color dawn = Color.white * 2f;
            // The lerp starts from the ambient light saved by Enable, so each strength gives one
            // brightness however often this runs.
            RenderSettings.ambientLight = Color.Lerp(_savedAmbientLight, dawn, t);
        }

        /// <summary>
        /// Each write is guarded by its flag. After ClearSavedFlags this method changes nothing,
        /// and a far clip saved without a camera now is skipped.
        /// </summary>
        private static void RestoreSavedValues()
        {
            if (_fogSaved)
                RenderSettings.fog = _savedFog;

            Camera cam = GetMainCamera();
            if (cam != null && _farClipSaved)
                cam.farClipPlane = _savedFarClipPlane;

            if (_shadowDistanceSaved)
                QualitySettings.shadowDistance = _savedShadowDistance;

            if (_lodBiasSaved)
                QualitySettings.lodBias = _savedLodBias;

            if (_maximumLodLevelSaved)
                QualitySettings.maximumLODLevel = _savedMaximumLodLevel;

            if (_ambientLightSaved)
                RenderSettings.ambientLight = _savedAmbientLight;
        }

        private static void ClearSavedFlags()
        {
            _fogSaved = false;
            _farClipSaved = false;
            _shadowDistanceSaved = false;
            _lodBiasSaved = false;
            _maximumLodLevelSaved = false;
            _ambientLightSaved = false;
        }

        /// <summary>
        /// Fills only references that are still null, preferring a singleton instance over a scene
        /// search. The true argument lets the search find inactive objects.
        /// </summary>
        private static void CacheUIReferences()
        {
            if (_menuSpectateList == null)
                _menuSpectateList = Object.FindObjectOfType<MenuSpectateList>(true);

            if (_spectateHeadUI == null)
            {
                _spectateHeadUI = SpectateHeadUI.instance;
                if (_spectateHeadUI == null)
                    _spectateHeadUI = Object.FindObjectOfType<SpectateHeadUI>(true);
            }

            if (_spectateNameUI == null)
            {
                _spectateNameUI = SpectateNameUI.instance;
                if (_spectateNameUI == null)
                    _spectateNameUI = Object.FindObjectOfType<SpectateNameUI>(true);
            }
        }

        private static void HidePhotoModeUI()
        {
            if (HUD.instance != null)
                HUD.instance.Hide();

            if (MissionUI.instance != null)
                MissionUI.instance.Hide();

            if (BatteryUI.instance != null)
                BatteryUI.instance.Hide();

            if (_spectateNameUI != null)
                _spectateNameUI.Hide();

            if (_spectateHeadUI != null)
                _spectateHeadUI.Hide();

            if (_menuSpectateList != null)
            {
                _menuSpectateList.Hide();
                HideMenuPlayerListedChildren();
            }

            SemiFunc.UIHideHealth();
            SemiFunc.UIHideOvercharge();
            SemiFunc.UIHideEnergy();
            SemiFunc.UIHideInventory();
            SemiFunc.UIHideHaul();
            SemiFunc.UIHideGoal();
            SemiFunc.UIHideCurrency();
            SemiFunc.UIHideAim();
            SemiFunc.UIHideTumble();
            SemiFunc.UIHideWorldSpace();
            SemiFunc.UIHideValuableDiscover();
            SemiFunc.UIHideShopCost();
        }

        /// <summary>
        /// Deactivates only objects that are currently active and records each one once, so the
        /// restore reactivates just what this code hid.
        /// </summary>
        private static void HideMenuPlayerListedChildren()
        {
            if (_menuSpectateList == null)
                return;

            for (int i = 0; i < _menuSpectateList.listObjects.Count; i++)
            {
                GameObject obj = _menuSpectateList.listObjects[i];
                if (obj == null)
                    continue;

                if (!obj.activeSelf)
                    continue;

                obj.SetActive(false);

                if (!_disabledMenuPlayerListedObjects.Contains(obj))
                    _disabledMenuPlayerListedObjects.Add(obj);
            }
        }

        /// <summary>
        /// Components are re-enabled before Show. Spectate UI is shown again only when a spectate
        /// camera exists.
        /// </summary>
        private static void RestorePhotoModeUI()
        {
            if (HUD.instance != null)
                HUD.instance.Show();

            if (_menuSpectateList != null)
            {
                _menuSpectateList.enabled = true;
                _menuSpectateList.Show();
            }

            for (int i = 0; i < _disabledMenuPlayerListedObjects.Count; i++)
            {
                GameObject obj = _disabledMenuPlayerListedObjects[i];
                if (obj == null)
                    continue;

                if (!obj.activeSelf)
                    obj.SetActive(true);
            }

            _disabledMenuPlayerListedObjects.Clear();

            if (_spectateNameUI != null)
            {
                _spectateNameUI.enabled = true;
                _spectateNameUI.Show();
            }

            if (_spectateHeadUI != null)
            {
                _spectateHeadUI.enabled = true;
                _spectateHeadUI.Show();
            }

            if (SpectateCamera.instance != null)
                SemiFunc.UIShowSpectate();
        }

        private static void HidePhotoModeEquipment()
        {
            FlashlightController flashlight = FlashlightController.Instance;
            if (flashlight == null)
                return;

            flashlight.hideFlashlight = true;
            flashlight.active = false;
            flashlight.LightActive = false;

            if (flashlight.mesh != null)
                flashlight.mesh.enabled = false;

            if (flashlight.spotlight != null)
                flashlight.spotlight.enabled = false;

            if (flashlight.halo != null)
                flashlight.halo.enabled = false;
        }

        /// <summary>
        /// Only the hide flag is cleared; active, LightActive and the renderer switches stay as
        /// HidePhotoModeEquipment left them.
        /// </summary>
        private static void RestorePhotoModeEquipment()
        {
            FlashlightController flashlight = FlashlightController.Instance;
            if (flashlight == null)
                return;

            flashlight.hideFlashlight = false;
        }

        private static void ResetCachedReferences()
        {
            _menuSpectateList = null;
            _spectateHeadUI = null;
            _spectateNameUI = null;
            _disabledMenuPlayerListedObjects.Clear();
        }

        /// <summary>
        /// Prefers the game director's main camera and falls back to Camera.main, which may also be
        /// null.
        /// </summary>
        private static Camera GetMainCamera()
        {
            if (GameDirector.instance != null && GameDirector.instance.MainCamera != null)
                return GameDirector.instance.MainCamera;

            return Camera.main;
        }
    }
}
