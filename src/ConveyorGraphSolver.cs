/*
 * Rewires every conveyor reachable from a starting conveyor and rebuilds their belt meshes. A
 * breadth-first walk collects the connected set, and every member's flow is cleared. Each member
 * is then linked to what it faces and to whatever feeds its tile. Meshes come last because they
 * read the wiring just set.
 */
using System.Collections.Generic;
using System.Linq;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public static class ConveyorGraphSolver
    {
        public static void UpdateGraphFrom(ProceduralConveyor start)
        {
            if (start == null || start.ParentTile == null) return;

            List<ProceduralConveyor> subGraph = new List<ProceduralConveyor>();
            Queue<ProceduralConveyor> queue = new Queue<ProceduralConveyor>();
            queue.Enqueue(start);
            HashSet<ProceduralConveyor> visited = new HashSet<ProceduralConveyor> { start };

            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                subGraph.Add(current);
                // The visited set stops cycles. Adjacency ignores facing, so belts that only touch
                // join the same set.
                foreach (var n in current.GetNeighbors())
                    if (visited.Add(n)) queue.Enqueue(n);
            }

            // All members are cleared before any wiring, since the later steps only add to it.
            foreach (var b in subGraph) b.ResetFlow();

            foreach (var current in subGraph)
            {
                int face = current.FacingNeighborIndex;
                if (face < 0 || face >= current.ParentTile.Neighbors.Count) continue;

                HexTile target = current.ParentTile.Neighbors[face];

                // A handler wins only if it lists this tile among its input tiles. Otherwise a
                // conveyor on the faced tile becomes the target.
                if (target.GetFirstContentOfType(out IItemHandler handler) && handler.InputTiles.Contains(current.ParentTile))
                    current.SetOutput(((MonoBehaviour)handler).transform.position, handler, null);
                else if (target.GetFirstContentOfType(out ProceduralConveyor downstream))
                    current.SetOutput(downstream.transform.position, null, downstream);

                foreach (var t in current.ParentTile.Neighbors)
                {
                    foreach (var c in t.Contents)
                    {
                        if (c is IItemProvider p && p.OutputTiles.Contains(current.ParentTile))
                            current.AddInput(((MonoBehaviour)p).transform.position, p);
                        else if (c is ProceduralConveyor conv)
                        {
                            int cFace = conv.FacingNeighborIndex;
                            // A neighbouring conveyor counts as an input only if it faces this
                            // tile. It gets no provider, because it pushes its own items.
                            if (cFace >= 0 && conv.ParentTile.Neighbors[cFace] == current.ParentTile)
                            {
                                current.AddInput(conv.transform.position, null);
                            }
                        }
                    }
                }
            }

            foreach (var c in subGraph) c.GenerateMesh();
        }
    }
}
