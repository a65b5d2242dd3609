// Stand-in for UnityEngine.Collider and UnityEngine.SphereCollider (Unity engine): shapes Physics.Raycast tests against.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        [field: SerializeField] public bool enabled { get; set; } = true;
    }

    public class SphereCollider : Collider
    {
        private static readonly List<SphereCollider> all = new();

        [field: SerializeField] public float radius { get; set; } = 0.5f;
        [field: SerializeField] public Vector3 center { get; set; }

        public SphereCollider() { all.Add(this); }

        internal Vector3 WorldCenter => transform.TransformPoint(center);

        internal float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * MathF.Max(MathF.Abs(s.x), MathF.Max(MathF.Abs(s.y), MathF.Abs(s.z)));
            }
        }

        // Enabled colliders on active scene objects (not prefab assets); destroyed ones are dropped from the registry.
        internal static List<SphereCollider> Live()
        {
            all.RemoveAll(c => c == null);
            return all.FindAll(c => c.enabled && c.gameObject != null && c.gameObject.inScene && c.gameObject.activeInHierarchy);
        }
    }
}
