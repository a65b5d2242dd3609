// Stand-in for UnityEngine.Camera and UnityEngine.Screen (Unity engine): perspective projection between screen pixels and world space.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private static readonly List<Camera> all = new();

        [field: SerializeField] public float fieldOfView { get; set; } = 60f;
        [field: SerializeField] public float nearClipPlane { get; set; } = 0.3f;

        public Camera() { all.Add(this); }

        // The first enabled camera on an active object.
        public static Camera main
        {
            get
            {
                all.RemoveAll(c => c == null);
                return all.Find(c => c.isActiveAndEnabled);
            }
        }

        private float TanHalfFov => MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        private static float Aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;

        // Screen pixels (bottom-left origin) to a ray from the near plane through that pixel.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float nx = pos.x / Screen.width * 2f - 1f;
            float ny = pos.y / Screen.height * 2f - 1f;
            var local = new Vector3(nx * TanHalfFov * Aspect, ny * TanHalfFov, 1f);
            Vector3 dir = transform.rotation * local;
            return new Ray(transform.position + dir * nearClipPlane, dir);
        }

        // World point to screen pixels; z is the distance in front of the camera along its view axis.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float nx = local.x / (local.z * TanHalfFov * Aspect);
            float ny = local.y / (local.z * TanHalfFov);
            return new Vector3((nx + 1f) * 0.5f * Screen.width, (ny + 1f) * 0.5f * Screen.height, local.z);
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }
}
