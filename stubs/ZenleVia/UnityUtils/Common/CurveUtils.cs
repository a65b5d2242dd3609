// Stand-in for ZenleVia.UnityUtils.Common.CurveUtils (maker's Unity utilities): sampled curves.
using UnityEngine;

namespace ZenleVia.UnityUtils.Common
{
    public static class CurveUtils
    {
        /// <summary>
        /// Fills points[0..subdivisions] with the cubic Bezier start-cp1-cp2-end sampled at even t, each point raised
        /// along world up by arcHeight * 4t(1-t) (0 at the ends, arcHeight in the middle).
        /// </summary>
        public static void CubicBezier(Vector3 start, Vector3 end, Vector3 cp1, Vector3 cp2, int subdivisions, Vector3[] points, float arcHeight = 0f)
        {
            int count = Mathf.Min(subdivisions, points.Length - 1);
            for (int i = 0; i <= count; i++)
            {
                float t = subdivisions > 0 ? (float)i / subdivisions : 0f;
                float u = 1f - t;
                Vector3 p = u * u * u * start + 3f * u * u * t * cp1 + 3f * u * t * t * cp2 + t * t * t * end;
                points[i] = p + Vector3.up * (arcHeight * 4f * t * u);
            }
        }
    }
}
