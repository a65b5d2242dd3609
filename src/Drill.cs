/*
 * Animates a working resource collector: while IsWorking, the body jitters within about 0.01 local
 * units using Perlin noise, and two drill parts spin opposite ways at 320 degrees per second.
 */
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class Drill : ResourceCollector
    {
        [SerializeField] private Transform drillBit;
        [SerializeField] private Transform drillPart1;
        [SerializeField] private Transform drillBody;
        /// <summary>
        /// Every tile counts as valid for this collector.
        /// </summary>
        protected override bool IsOnValidTile() { return true; }
        protected override void Update()
        {
            base.Update();
            if (!IsWorking) return;

            float maxOffset = 0.01f;
            // The position is replaced each frame, not offset.
            drillBody.localPosition = new Vector3(
                Mathf.PerlinNoise(Time.time * 5f, 0) * maxOffset,
                Mathf.PerlinNoise(0, Time.time * 5f) * maxOffset,
                Mathf.PerlinNoise(Time.time * 5f, Time.time * 5f) * maxOffset
            );

            // Rotate drill bit
            float rotationSpeed = 320f; // degrees per second
            drillBit.Rotate(Vector3.forward, rotationSpeed * Time.deltaTime, Space.Self);
            drillPart1.Rotate(Vector3.forward, -rotationSpeed * Time.deltaTime, Space.Self);
        }
    }
}
