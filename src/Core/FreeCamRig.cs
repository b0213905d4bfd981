/*
 * Owns the single GameObject that serves as the free camera's movable parent. EnsureCreated makes
 * it at most once. Transform and IsValid report null or false once it is destroyed, including by
 * Unity. Destroy schedules removal and drops the reference.
 */
using UnityEngine;

namespace AdvancedFreeCam.Core
{
    internal sealed class FreeCamRig
    {
        private GameObject _gameObject;

        internal Transform Transform => _gameObject != null ? _gameObject.transform : null;
        internal bool IsValid => _gameObject != null;

        internal void EnsureCreated()
        {
            if (_gameObject != null)
                return;

            _gameObject = new GameObject("AdvancedFreeCam_Rig");
        }

        /// <summary>
        /// Does nothing when no rig object exists.
        /// </summary>
        internal void SetPose(Vector3 position, Quaternion rotation)
        {
            var t = Transform;
            if (t == null)
                return;

            t.position = position;
            t.rotation = rotation;
        }

        internal void Destroy()
        {
            if (_gameObject == null)
                return;

            Object.Destroy(_gameObject);
            _gameObject = null;
        }
    }

   
}
