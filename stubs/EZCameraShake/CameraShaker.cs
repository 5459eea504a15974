// Stand-in for EZCameraShake: the camera is not rendered, so a shake only prints.
using UnityEngine;

namespace EZCameraShake
{
    public class CameraShaker : MonoBehaviour
    {
        public static CameraShaker Instance;

        private void Awake() => Instance = this;

        public void ShakeOnce(float magnitude, float roughness, float fadeInTime, float fadeOutTime) =>
            Engine.Print("[shake] " + magnitude);
    }
}
