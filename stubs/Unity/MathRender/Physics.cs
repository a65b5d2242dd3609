// Stand-in for UnityEngine.Physics, Ray, RaycastHit and LayerMask (Unity engine): raycasts against active sphere colliders.
using System;

namespace UnityEngine
{
    public struct Ray
    {
        private Vector3 m_Direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; m_Direction = direction.normalized; }
        public Vector3 origin { get; set; }
        public Vector3 direction { get => m_Direction; set => m_Direction = value.normalized; }
        public Vector3 GetPoint(float distance) => origin + m_Direction * distance;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        /// <summary>
        /// This stub always gives the collider's transform, while Unity gives the transform of the
        /// attached Rigidbody when the collider has one.
        /// </summary>
        public Transform transform => collider != null ? collider.transform : null;
    }

    [Serializable]
    public struct LayerMask
    {
        [SerializeField] private int m_Mask;
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int mask) => new LayerMask { m_Mask = mask };
    }

    public static class Physics
    {
        // Nearest hit along the ray among enabled SphereColliders on active objects in the mask's layers;
        // a ray starting inside a sphere does not hit it (as in Unity).
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            bool found = false;
            float best = maxDistance;
            foreach (var sc in SphereCollider.Live())
            {
                if ((layerMask & (1 << sc.gameObject.layer)) == 0) continue;
                Vector3 c = sc.WorldCenter;
                float r = sc.WorldRadius;
                Vector3 oc = ray.origin - c;
                float b = Vector3.Dot(oc, ray.direction);
                float cc = Vector3.Dot(oc, oc) - r * r;
                if (cc <= 0f) continue;
                float disc = b * b - cc;
                if (disc < 0f) continue;
                float t = -b - MathF.Sqrt(disc);
                if (t < 0f || t > best) continue;
                best = t;
                found = true;
                Vector3 p = ray.GetPoint(t);
                hitInfo = new RaycastHit { point = p, normal = (p - c).normalized, distance = t, collider = sc };
            }
            return found;
        }
    }
}
