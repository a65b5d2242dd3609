// Stand-in for ZenleVia.UnityUtils.Common.TransformUtils (maker's Unity utilities): mesh bounds of an object hierarchy.
using System.Collections.Generic;
using UnityEngine;

namespace ZenleVia.UnityUtils.Common
{
    public static class TransformUtils
    {
        /// <summary>Bounds of every mesh under root (itself included) in root's local space, so root's own scale is left out.</summary>
        public static Bounds GetLocalBounds(Transform root) => Encapsulate(root, root.InverseTransformPoint, root.position);

        /// <summary>Centre of the world-space bounds of the meshes under t; t's position when it has none.</summary>
        public static Vector3 GetObjectCenter(this Transform t) => Encapsulate(t, p => p, t.position).center;

        private static Bounds Encapsulate(Transform root, System.Func<Vector3, Vector3> toSpace, Vector3 fallbackWorld)
        {
            bool any = false;
            Bounds result = default;
            foreach (Vector3 corner in WorldCorners(root))
            {
                Vector3 p = toSpace(corner);
                if (!any) { result = new Bounds(p, Vector3.zero); any = true; }
                else result.Encapsulate(p);
            }
            return any ? result : new Bounds(toSpace(fallbackWorld), Vector3.zero);
        }

        private static IEnumerable<Vector3> WorldCorners(Transform root)
        {
            foreach (MeshFilter filter in root.GetComponentsInChildren<MeshFilter>(true))
            {
                Mesh mesh = filter.sharedMesh;
                if (mesh == null) continue;
                Bounds b = mesh.bounds;
                Vector3 min = b.min, max = b.max;
                for (int i = 0; i < 8; i++)
                {
                    var local = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
                    yield return filter.transform.TransformPoint(local);
                }
            }
        }
    }
}
