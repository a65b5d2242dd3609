/*
 * A timed camera state that spins the camera and changes its distance to the manager's target at
 * random each frame. The camera's rotation is set directly, and the manager's transform is placed
 * behind the target along that rotation. The state reports done once its duration in seconds has
 * passed.
 */
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
	public class FlyAroundLikeCrazyState : CameraManager.CameraState
	{
		private float yaw;
		private float pitch;
		private float roll;
		private float distance;
		private float targetDistance;
		private float zoomVelocity;

		private readonly float duration;
		private float elapsedTime;

		public FlyAroundLikeCrazyState(CameraManager manager, float duration) : base(manager)
		{
			this.duration = duration;
		}

		public override void OnBegin()
		{
			Vector3 euler = mgr.TargetCamera.transform.rotation.eulerAngles;
			yaw = euler.y;
			pitch = euler.x;
			roll = euler.z;
			// The distance starts at a fixed 10 units and ignores the camera's previous distance.
			distance = targetDistance = 10f;
		}

		public override void OnUpdate()
		{
			if (!mgr.TargetTransform)
				return;

			// Violent randomized yaw/pitch/roll
			yaw += Random.Range(-180f, 180f) * Time.deltaTime;
			// The random rates are in degrees per second. At 60 fps, pitch moves at most 1.5
			// degrees per frame.
			pitch += Random.Range(-90f, 90f) * Time.deltaTime;
			roll += Random.Range(-360f, 360f) * Time.deltaTime;

			// Random wild zoom changes
			targetDistance += Random.Range(-5f, 5f) * Time.deltaTime;
			distance = Mathf.SmoothDamp(distance, targetDistance, ref zoomVelocity, 0.1f);
			// Only the smoothed distance is clamped. targetDistance can keep drifting past
			// MinDistance or MaxDistance.
			distance = Mathf.Clamp(distance, mgr.MinDistance, mgr.MaxDistance);

			// Apply rotation with full roll
			Quaternion rot = Quaternion.Euler(pitch, yaw, roll);
			mgr.TargetCamera.transform.rotation = rot;

			// Position camera directly around target
			Vector3 offset = rot * Vector3.back * distance;
			// Vector3.back rotated by the camera rotation puts the camera behind the target along
			// its own view, so the target stays centred.
			mgr.transform.position = mgr.TargetTransform.position + offset;

			// Time only advances while a target exists, because the early return above skips this
			// line.
			elapsedTime += Time.deltaTime;
		}

		public override bool IsDone => elapsedTime >= duration;
	}
}
