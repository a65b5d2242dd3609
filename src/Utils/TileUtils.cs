using System.Collections.Generic;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.UnityUtils.Common;
using UnityEngine;

namespace ZenleVia.PlanetFactory.Utils
{
    public static class TileUtils
    {
        /// <summary>
        /// Scales any GameObject to fit within a HexTile, regardless of local or world scale.
        /// </summary>
        /// <param name="tile">The hex tile to fit within.</param>
        /// <param name="objectToFit">The object whose scale will be modified.</param>
        /// <param name="padding">Optional padding to leave space inside the tile.</param>
        /// <returns>The scale vector to apply.</returns>
        public static Vector3 FitToTile(HexTile tile, GameObject objectToFit, float padding = 0.8f)
        {
            // Uses local bounds so the object's current scale does not affect the factor.
            Bounds originalBounds = TransformUtils.GetLocalBounds(objectToFit.transform);
            // Half the larger horizontal extent. For bounds 2 by 4 this gives a radius of 2.
            float objectRadius = Mathf.Max(originalBounds.size.x, originalBounds.size.z) / 2f;
            float tileRadius = tile.GetRadius();
            // For a tile radius of 1, an object radius of 2 and padding 0.8, the scale factor is
            // 0.4. A flat object with zero x and z size divides by zero.
            float scaleFactor = tileRadius / objectRadius * padding;

            return Vector3.one * scaleFactor;
        }

        /// <summary>
        /// Returns a quaternion that rotates an object to face a neighbor of the given tile,
        /// keeping the object aligned with the tile's surface normal.
        /// </summary>
        public static Quaternion GetRotationToNeighbor(HexTile tile, int neighborIndex, bool flattenY = false)
        {
            // Wraps indices that are too large, so with 6 neighbours an index of 7 picks neighbour
            // 1. A negative index stays negative and fails on the indexer.
            int index = neighborIndex % tile.Neighbors.Count;

            HexTile neighbor = tile.Neighbors[index];
            Vector3 dir = neighbor.WorldPosition - tile.WorldPosition;

            if (flattenY)
                dir = Vector3.ProjectOnPlane(dir, tile.Normal);

            // The tile normal is the up vector, so the object stays upright on the sphere's
            // surface.
            return Quaternion.LookRotation(dir.normalized, tile.Normal);
        }


        public static Vector3 GetRandomPointInTile(HexTile tile, System.Random rng)
        {
            List<Vector3> corners = tile.Data.CornerVertices;

            int triCount = corners.Count;
            // Picks one fan triangle (centre, corner, next corner) with equal odds, whatever its
            // area.
            int triIndex = rng.Next(0, triCount);

            Vector3 v0 = tile.Data.CenterPosition;
            Vector3 v1 = corners[triIndex];
            Vector3 v2 = corners[(triIndex + 1) % triCount];

            // Barycentric sampling, folding points outside the triangle back inside
            float b1 = RandomUtils.NextFloat(rng);
            float b2 = RandomUtils.NextFloat(rng);
            // Mirrors points from the far half of the square back into the triangle, so the result
            // stays spread evenly.
            if (b1 + b2 > 1f) { b1 = 1f - b1; b2 = 1f - b2; }

            Vector3 localPoint = v0 + b1 * (v1 - v0) + b2 * (v2 - v0);

            // Local → world → back to planet-local space
            // This pair transforms with the same planet transform and ends in the same
            // planet-local space as localPoint.
            Vector3 worldPoint = tile.Planet.transform.TransformPoint(localPoint);
            return tile.Planet.transform.InverseTransformPoint(worldPoint);
        }
    }
}
