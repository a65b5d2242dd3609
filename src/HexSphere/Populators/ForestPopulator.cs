/*
 * Spawns a random cluster of tree prefabs on one tile under a new child of the planet. All layout
 * draws come from the passed System.Random. The trees start at zero scale and grow together in one
 * coroutine, which runs on the planet because a ScriptableObject cannot start coroutines. The
 * parent is then registered as foliage on the tile.
 */
using System.Collections;
using System.Collections.Generic;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using UnityEngine;

namespace ZenleVia.PlanetFactory.HexSphere.Populators
{
    [CreateAssetMenu(menuName = "PlanetFactory/Populators/Forest")]
    public class ForestPopulator : BiomePopulator
    {
        [SerializeField] private float maxTiltAngle = 10f;
        [SerializeField] private GameObject[] treePrefabs;
        [SerializeField] private Vector2Int treeCountRange = new(3, 7);
        [SerializeField] private float growDuration = 1f; // Duration of the grow animation

        public override void Populate(HexTile tile, NetworkPlanet planet, System.Random rng)
        {
            if (treePrefabs == null || treePrefabs.Length == 0) return;

            // The parent sits at the planet origin with no rotation, so tree localPosition values
            // are in planet-local space, the same space as tile.LocalPosition.
            var parent = new GameObject($"Forest_{tile.Data.ID}");
            parent.transform.SetParent(planet.transform, false);
            parent.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);

            // Next's upper bound is exclusive, so adding 1 makes the range inclusive: (3, 7)
            // yields 3 to 7 trees.
            int treeCount = rng.Next(treeCountRange.x, treeCountRange.y + 1);
            float hexRadius = tile.GetRadius();

            // Keep track of created trees to animate them as a batch
            var treesToAnimate = new List<TreeAnimData>(treeCount);

            for (int i = 0; i < treeCount; i++)
            {
                var prefab = treePrefabs[rng.Next(0, treePrefabs.Length)];
                Vector3 randomInPlane = RandomPointInHex(hexRadius, rng);

                Quaternion tileRotation = tile.LocalRotation;
                // The disc offset lies in the tile's y-up tangent plane; rotating it by the tile
                // rotation places it on the tile surface.
                Vector3 finalPos = tile.LocalPosition + (tileRotation * randomInPlane);

                float tiltX = (float)(rng.NextDouble() * 2.0 - 1.0) * maxTiltAngle;
                float tiltZ = (float)(rng.NextDouble() * 2.0 - 1.0) * maxTiltAngle;
                float yRot = (float)(rng.NextDouble() * 360.0);

                Quaternion finalRot = tileRotation * Quaternion.Euler(tiltX, yRot, tiltZ);

                var tree = Object.Instantiate(prefab, parent.transform);
                tree.transform.localPosition = finalPos;
                tree.transform.localRotation = finalRot;

                // Calculate Target Size
                float baseSizeForDensity = hexRadius / (treeCount * 0.6f);
                float randomScaleMultiplier = 0.8f + (float)rng.NextDouble() * 0.4f;
                // Size shrinks as more trees share a tile: hexRadius 1 with 5 trees gives a base
                // of 1 / 3 ≈ 0.333, and the random 0.8 to 1.2 factor makes it about 0.27 to 0.4.
                float finalSize = baseSizeForDensity * randomScaleMultiplier;

                // Set initial scale to 0 for the animation
                tree.transform.localScale = Vector3.zero;

                // Store data to animate later
                treesToAnimate.Add(new TreeAnimData
                {
                    Transform = tree.transform,
                    TargetScale = Vector3.one * finalSize
                });
            }

            // Start the animation Coroutine on the Planet
            if (treesToAnimate.Count > 0)
            {
                planet.StartCoroutine(AnimateBatch(treesToAnimate));
            }

            RegisterToPlanet(parent, tile);
        }

        /// <summary>
        /// Eases every stored tree from zero to its target scale over growDuration seconds. A
        /// growDuration of zero or less skips the loop and sets the final scales at once.
        /// </summary>
        private IEnumerator AnimateBatch(List<TreeAnimData> trees)
        {
            float timer = 0f;

            while (timer < growDuration)
            {
                timer += Time.deltaTime;
                // The clamp keeps the last frame at t = 1. The curve gives 0 at t = 0, overshoots
                // 1 near the end and returns to exactly 1 at t = 1.
                float t = Mathf.Clamp01(timer / growDuration);

                // EaseOutBack constants
                const float c1 = 1.70158f;
                const float c3 = c1 + 1;
                // EaseOutBack formula: 1 + c3 * (t-1)^3 + c1 * (t-1)^2
                float val = 1 + c3 * Mathf.Pow(t - 1, 3) + c1 * Mathf.Pow(t - 1, 2);

                for (int i = 0; i < trees.Count; i++)
                {
                    // Must check if the tree hasn't been destroyed/deleted
                    if (trees[i].Transform == null) continue;

                    trees[i].Transform.localScale = trees[i].TargetScale * val;
                }

                yield return null;
            }

            // Force exact final scale to remove any floating point error
            for (int i = 0; i < trees.Count; i++)
            {
                if (trees[i].Transform == null) continue;
                trees[i].Transform.localScale = trees[i].TargetScale;
            }
        }

        private struct TreeAnimData
        {
            public Transform Transform;
            public Vector3 TargetScale;
        }

        /// <summary>
        /// Samples a disc of 0.8 × radius; the square root spreads points evenly by area, so a draw
        /// of 0.25 gives r = 0.4 × radius.
        /// </summary>
        private Vector3 RandomPointInHex(float radius, System.Random rng)
        {
            float r = radius * Mathf.Sqrt((float)rng.NextDouble()) * 0.8f;
            float theta = (float)rng.NextDouble() * 2f * Mathf.PI;
            return new Vector3(r * Mathf.Cos(theta), 0f, r * Mathf.Sin(theta));
        }
    }
}
