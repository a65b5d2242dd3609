/*
 * Holds a curved path between a tile on one planet and a tile on another as subdivisions+1 points
 * built by CurveUtils.CubicBezier. The constructor computes the points. UpdatePath recomputes them
 * only after the target tile's world position moves, and WithSubdivisions and WithArcHeight
 * rebuild them at once. SamplePoint and Length read the stored points, and DrawPath draws them as
 * debug lines.
 */
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.UnityUtils.Common;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class ProjectilePath
    {
        private readonly NetworkPlanet fromPlanet;
        private readonly HexTile fromTile;
        private readonly NetworkPlanet toPlanet;
        private readonly HexTile toTile;
        private Vector3[] pathPoints;

        /// <summary>
        /// Sum of the straight segment lengths, recomputed on every read.
        /// </summary>
        public float Length
        {
            get
            {
                float length = 0f;
                for (int i = 0; i < pathPoints.Length - 1; i++)
                {
                    length += Vector3.Distance(pathPoints[i], pathPoints[i + 1]);
                }
                return length;
            }
        }

        private Vector3 targetPosCache = Vector3.zero;
        private int subdivisions = 10;
        private float arcHeight = 1.5f;

        public ProjectilePath(NetworkPlanet fromPlanet, HexTile fromTile, NetworkPlanet toPlanet, HexTile toTile)
        {
            this.fromPlanet = fromPlanet;
            this.fromTile = fromTile;
            this.toPlanet = toPlanet;
            this.toTile = toTile;
            
            pathPoints = new Vector3[subdivisions + 1];
            CalculatePath();
        }

        public void UpdatePath()
        {
            if (toTile == null || Mathf.Approximately(Vector3.Distance(toTile.WorldPosition, targetPosCache), 0)) return;

            CalculatePath();
        }

        /// <summary>
        /// t is clamped to 0..1 and spread evenly over segments, not by distance. With 10
        /// subdivisions, t=0.37 lands 70% of the way from point 3 to point 4, and t=1 ends on the
        /// last point.
        /// </summary>
        public Vector3 SamplePoint(float t)
        {
            t = Mathf.Clamp01(t);
            float globalT = t * subdivisions;
            int segIndex = Mathf.Clamp(Mathf.FloorToInt(globalT), 0, pathPoints.Length - 2);
            float localT = globalT - segIndex;
            return Vector3.Lerp(pathPoints[segIndex], pathPoints[segIndex + 1], localT);
        }

        private void CalculatePath()
        {
            // With a planet or tile missing, the previous points are kept and the cache is not
            // refreshed.
            if (!fromPlanet || !toPlanet || fromTile == null || toTile == null) return;

            var startPos = fromTile.WorldPosition;
            var endPos = toTile.WorldPosition;
            targetPosCache = endPos;

            var worldDistance = Vector3.Distance(startPos, endPos);
            // Control points sit out along each tile's normal by 30% of the straight distance; for
            // example, tiles 10 units apart give 3 units.
            float controlOffset = worldDistance * 0.3f;

            Vector3 cp1 = startPos + fromTile.Normal * controlOffset;
            Vector3 cp2 = endPos + toTile.Normal * controlOffset;

            CurveUtils.CubicBezier(startPos, endPos, cp1, cp2, subdivisions, pathPoints, arcHeight);
        }

        public void DrawPath()
        {
            if (fromTile == null || toTile == null) return;

            for (int i = 0; i < pathPoints.Length - 1; i++)
            {
                Debug.DrawLine(pathPoints[i], pathPoints[i + 1], Color.cyan);
            }
        }

        public ProjectilePath WithSubdivisions(int subdivisions)
        {
            // At least one subdivision keeps two points, so SamplePoint always has a segment.
            subdivisions = Mathf.Max(1, subdivisions);
            if (this.subdivisions == subdivisions) return this;
            this.subdivisions = subdivisions;
            pathPoints = new Vector3[subdivisions + 1];
            // Zeroing the cache makes UpdatePath retry if CalculatePath returns early.
            targetPosCache = Vector3.zero;
            CalculatePath();
            return this;
        }

        public ProjectilePath WithArcHeight(float arcHeight)
        {
            if (Mathf.Approximately(this.arcHeight, arcHeight)) return this;
            this.arcHeight = arcHeight;
            targetPosCache = Vector3.zero;
            CalculatePath();
            return this;
        }
    }
}
