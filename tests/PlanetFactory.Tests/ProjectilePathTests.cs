using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.PlanetFactory.Utils;
using ZenleVia.Util.UniTerminal;

namespace ZenleVia.PlanetFactory.Tests
{
    public class ProjectilePathTests : GameTest
    {
        static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f) =>
            Assert.True(Vector3.Distance(expected, actual) < tolerance, $"expected {expected}, got {actual}");

        [Fact]
        public void PathSamplesSubdivisionsPlusOnePointsFromTileToTileFollowsAMovedTargetAndIsBuiltByTheConsole()
        {
            var host = BootAndHost();
            NetworkPlanet home = host.PlayerPlanet, hub = PlanetManager.Instance.HubPlanet;
            HexTile from = home.HexSphere.GetTile(0), to = hub.HexSphere.GetTile(7);
            Vector3 a = from.WorldPosition, b = to.WorldPosition;
            float distance = Vector3.Distance(a, b);

            var path = new ProjectilePath(home, from, hub, to).WithArcHeight(0f).WithSubdivisions(4);
            foreach (float t in new[] { -1f, 0f }) Near(a, path.SamplePoint(t));
            foreach (float t in new[] { 1f, 2f }) Near(b, path.SamplePoint(t));
            // Point 2 of 4 is the Bezier midpoint with control points 0.3*distance out along each tile's normal.
            Near((a + b) / 2 + 0.375f * 0.3f * distance * (from.Normal + to.Normal), path.SamplePoint(0.5f), 1e-2f);
            // Straight between points.
            Near((path.SamplePoint(0.25f) + path.SamplePoint(0.5f)) / 2, path.SamplePoint(0.375f));
            Assert.True(Vector3.Distance(path.SamplePoint(0.5f), path.WithArcHeight(5f).SamplePoint(0.5f)) > 1f, "arc height ignored");

            // One subdivision (also the floor for 0) is the straight line.
            foreach (int n in new[] { 1, 0 })
            {
                path.WithSubdivisions(n);
                Near((a + b) / 2, path.SamplePoint(0.5f));
                Assert.Equal(distance, path.Length, 2);
            }

            // The target planet moves: UpdatePath re-aims at the tile.
            path.WithSubdivisions(10);
            hub.transform.position += new Vector3(0f, 20f, 0f);
            Near(b, path.SamplePoint(1f));
            path.UpdatePath();
            Near(to.WorldPosition, path.SamplePoint(1f));

            // The console's test_projectile_path builds one between two players' planets (by client id): the test
            // component's subdivisions + 1 points from tile to tile.
            var test = home.GetComponent<ProjectilePathTest>();
            static object Field(object o, string name) => o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
            Step();
            object started = Field(test, "projectilePath");
            Assert.NotNull(started);
            Assert.Equal(("ProjectilePathTest command executed.", true), UniTerminal.Execute("test_projectile_path 0 0"));
            Step();
            object built = Field(test, "projectilePath");
            Assert.NotSame(started, built);
            var points = (Vector3[])Field(built, "pathPoints");
            Assert.Equal((int)Field(test, "subdivisions") + 1, points.Length);
            HexTile start = (HexTile)Field(built, "fromTile"), end = (HexTile)Field(built, "toTile");
            Assert.Same(home, start.Planet);
            Assert.Same(home, end.Planet);
            Near(start.WorldPosition, points[0]);
            Near(end.WorldPosition, points[^1]);
            Assert.False(UniTerminal.Execute("test_projectile_path 0 7").Success); // no player 7
            Step(3);
            Assert.Empty(Errors);
        }

        [Fact]
        public void TileUtilsFitScaleFaceANeighbourAndPickPointsInsideTheTile()
        {
            var host = BootAndHost();
            // A hexagon whose neighbours' heights differ least from its own, so the look at each neighbour stays upright.
            HexTile tile = host.PlayerPlanet.HexSphere.Tiles.Where(t => t.Neighbors.Count == 6)
                .OrderBy(t => t.Neighbors.Max(n => Mathf.Abs(n.Data.Height - t.Data.Height))).First();

            // FitToTile: the larger horizontal extent of the object's meshes in its own space (its scale left out).
            var obj = new GameObject("Model");
            obj.transform.localScale = Vector3.one * 3f;
            var part = new GameObject("Part").AddComponent<MeshFilter>();
            part.sharedMesh = new Mesh { vertices = new[] { new Vector3(-1f, -0.5f, -2f), new Vector3(1f, 0.5f, 2f) } };
            part.transform.SetParent(obj.transform, false);
            part.transform.localScale = Vector3.one * 0.5f; // 1 x 0.5 x 2 in the model's space: radius 1
            Near(Vector3.one * (tile.GetRadius() * 0.8f), TileUtils.FitToTile(tile, obj));
            Near(Vector3.one * tile.GetRadius(), TileUtils.FitToTile(tile, obj, 1f));

            for (int i = 0; i < 6; i++)
            {
                Vector3 dir = (tile.Neighbors[i].WorldPosition - tile.WorldPosition).normalized;
                Quaternion look = TileUtils.GetRotationToNeighbor(tile, i);
                Near(dir, look * Vector3.forward);
                Assert.True(Vector3.Dot(look * Vector3.up, tile.Normal) > 0.7f, "not upright on the tile");
                Near(dir, TileUtils.GetRotationToNeighbor(tile, i + 6) * Vector3.forward);
                Quaternion flat = TileUtils.GetRotationToNeighbor(tile, i, flattenY: true);
                Near(Vector3.ProjectOnPlane(dir, tile.Normal).normalized, flat * Vector3.forward);
                Near(tile.Normal, flat * Vector3.up);
            }

            // Random points, in planet space, lie in the tile: nearer its centre than any neighbour's.
            Vector3 centre = tile.Data.CenterPosition;
            var points = Enumerable.Range(0, 50).Select(seed => TileUtils.GetRandomPointInTile(tile, new System.Random(seed))).ToArray();
            foreach (Vector3 p in points)
                foreach (HexTile n in tile.Neighbors)
                    Assert.True(Vector3.Distance(p, centre) <= Vector3.Distance(p, n.Data.CenterPosition) + 1e-3f, $"{p} outside the tile");
            Near(points[3], TileUtils.GetRandomPointInTile(tile, new System.Random(3)));
            Assert.True(points.Distinct().Count() > 45);
            Assert.True(points.Max(p => Vector3.Distance(p, centre)) > tile.GetRadius() / 2f);
        }
    }
}
