/*
 * Wraps one TileData on a planet. It derives the tile's local pose from the data, keeps the
 * neighbour tiles and a list of contents, and passes content changes to the planet's
 * ContentManager and to the contents of this tile and its neighbours. The pose is computed in the
 * constructor; after Height or CenterPosition changes, call RecalculateTransform again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Rendering;

namespace ZenleVia.PlanetFactory.HexSphere.Tiles
{
    public class HexTile
    {
        public TileData Data { get; private set; }
        public NetworkPlanet Planet { get; private set; }

        /// <summary>
        /// Every assignment runs OnDestroyed, even when the value is unchanged or set to false.
        /// </summary>
        public bool IsDestroyed { get => _isDestroyed; set { _isDestroyed = value; OnDestroyed(); } }
        private bool _isDestroyed = false;

        public Vector3 LocalPosition { get; private set; }
        public Quaternion LocalRotation { get; private set; }
        public Vector3 WorldPosition => Planet.transform.TransformPoint(LocalPosition);
        public Quaternion WorldRotation => Planet.transform.rotation * LocalRotation;
        public Vector3 Normal => Planet.transform.TransformDirection(LocalPosition.normalized);

        private HexTile[] neighbors = Array.Empty<HexTile>();
        /// <summary>
        /// Wraps the current array in a new read-only view on each access.
        /// </summary>
        public ReadOnlyCollection<HexTile> Neighbors => Array.AsReadOnly(neighbors);

        private readonly List<ITileContent> contents = new();
        public IReadOnlyList<ITileContent> Contents => contents;
        public bool HasContent => contents.Count > 0;

        public HexTile(TileData data, NetworkPlanet planet)
        {
            Data = data;
            Planet = planet;
            RecalculateTransform();
        }

        protected virtual void OnDestroyed()
        {

        }

        public void RecalculateTransform()
        {
            // Height is added along the outward direction: a center at distance 10 with Height 0.5
            // gives a position at distance 10.5.
            float finalRadius = Data.CenterPosition.magnitude + Data.Height;
            LocalPosition = Data.CenterPosition.normalized * finalRadius;
            // Turns local up into the outward normal, so objects placed with y up stand upright on
            // the tile.
            LocalRotation = Quaternion.FromToRotation(Vector3.up, Data.CenterPosition.normalized);
        }

        public void SetNeighbors(HexTile[] neighborTiles)
        {
            neighbors = neighborTiles ?? Array.Empty<HexTile>();
        }

        public float GetRadius()
        {
            if (Data.CornerVertices == null || Data.CornerVertices.Count == 0) return 1f;
            // Measures from the generator center, not from the Height-adjusted LocalPosition, to
            // the first corner; returns 1 when there are no corners.
            return Vector3.Distance(Data.CenterPosition, Data.CornerVertices[0]);
        }

        public bool CanHoldContent(ITileContent content)
        {
            if (content == null) return false;
            foreach (var existing in contents)
            {
                // A single null entry rejects all new content, and each pair of contents must
                // accept each other.
                if (existing == null || !content.CanCoexist(content, existing) || !existing.CanCoexist(existing, content))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Does not call CanHoldContent; it only skips an item already in the list by Equals. The
        /// content is registered before neighbours are notified.
        /// </summary>
        public void AddContent(ITileContent c)
        {
            if (!contents.Contains(c))
            {
                contents.Add(c);
                Planet.ContentManager.RegisterContent(c);
                NotifyNeighborsChanged();
            }
        }
        public void RemoveContent(ITileContent c)
        {
            if (contents.Remove(c))
            {
                Planet.ContentManager.UnregisterContent(c);
                c.OnRemove();
                NotifyNeighborsChanged();
            }
        }
        public bool GetFirstContentOfType<T>(out T content) where T : class
        {
            foreach (var c in contents)
            {
                if (c is T found)
                {
                    content = found;
                    return true;
                }
            }
            content = default;
            return false;
        }

        /// <summary>
        /// Reads contents lazily, while the caller enumerates, so adding or removing content during
        /// the loop makes the List enumerator throw.
        /// </summary>
        public IEnumerable<T> GetContentsOfType<T>() where T : class, ITileContent
        {
            foreach (var c in contents)
                if (c is T t) yield return t;
        }

        /// <summary>
        /// Clears and refills the caller's list, so repeated queries can reuse one buffer; returns
        /// the number of matches.
        /// </summary>
        public int GetContentsOfType<T>(List<T> results) where T : class, ITileContent
        {
            results.Clear();

            for (int i = 0; i < contents.Count; i++)
                if (contents[i] is T t) results.Add(t);

            return results.Count;
        }


        public void NotifyNeighborsChanged()
        {
            foreach (var neighbor in neighbors)
            {
                // The contents of each neighbour are told first, then this tile's own contents,
                // each with this tile as the argument.
                foreach (var content in neighbor.contents) content.OnNeighborTileChanged(this);
            }
            foreach (var content in contents) content.OnNeighborTileChanged(this);
        }
    }
}
