/*
 * Camera state that circles the manager around its target at radius 20 and height 10 while the
 * camera looks at the target. It turns 20 degrees per second, a full lap every 18 seconds, and
 * reports done once the given duration has elapsed.
 */
using ZenleVia.PlanetFactory.HexSphere;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.UnityUtils.Common;
using ZenleVia.Util.UniTerminal;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class StaticOrbitState : CameraManager.CameraState
    {
        private float angle = 0f;
        private readonly float distance = 20f;
        private readonly float height = 10f;
        private readonly float speed = 20f;
        private readonly float duration;
        private float elapsedTime = 0f;

        public StaticOrbitState(CameraManager manager, float duration) : base(manager)
        {
            this.duration = duration;
        }

        public override void OnUpdate()
        {
            // Without a target nothing moves and elapsed time stops, so the state never finishes.
            if (!mgr.TargetTransform) return;

            angle += speed * Time.deltaTime;
            if (angle >= 360f) angle -= 360f;

            var rad = angle * Mathf.Deg2Rad;
            var offset = new Vector3(Mathf.Cos(rad), 0, Mathf.Sin(rad)) * distance;
            offset.y = height;

            mgr.transform.position = mgr.TargetTransform.position + offset;
            mgr.TargetCamera.transform.LookAt(mgr.TargetTransform.position);

            elapsedTime += Time.deltaTime;
        }

        public override bool IsDone => elapsedTime >= duration;
    }
}
