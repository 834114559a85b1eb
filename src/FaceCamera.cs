/*
 * Turns its object to match the first camera rig's scene camera every LateUpdate, and does nothing
 * while no rig or scene camera exists.
 */
using RoR2;
using UnityEngine;

namespace LowKeyMidItems
{
    internal class FaceCamera : MonoBehaviour
    {
        private void LateUpdate()
        {
            var cameras = CameraRigController.readOnlyInstancesList;
            if (cameras.Count == 0 || !cameras[0].sceneCam)
            {
                return;
            }
            transform.rotation = cameras[0].sceneCam.transform.rotation;
        }
    }
}
