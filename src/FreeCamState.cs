/*
 * Lets the player fly the camera freely. The look input turns the camera while the right mouse
 * button is held, and the move input plus Q and E shift it. Movement changes an offset instead of
 * the position, and OnLateUpdate adds that offset to the target's position, so the camera rides
 * along with a moving target. OnBegin sets yaw, pitch and the offset from the current pose, so
 * switching modes causes no jump. The cursor is freed whenever the state begins, is interrupted or
 * the right button is released.
 */
using ZenleVia.UnityUtils.Common.Attributes;
using UnityEngine;
using UnityEngine.InputSystem;
using ZenleVia.UnityUtils.Input;

namespace ZenleVia.PlanetFactory
{
	public class FreeCamState : CameraManager.CameraState
	{
		private float yaw;
		private float pitch;
		private Vector3 relativeOffset;

		private InputAction lookAction;
		private InputAction moveAction;
		private InputAction cameraBoostAction;

		public FreeCamState(CameraManager manager) : base(manager) { }

		public override void OnInitialize()
		{
			base.OnInitialize();
			if (InputManager.Instance)
			{
				// Without an InputManager these stay null, and OnUpdate then does nothing.
				lookAction = InputManager.Instance["Look"];
				moveAction = InputManager.Instance["Move"];
				cameraBoostAction = InputManager.Instance["CameraBoost"];
			}
		}

		public override void OnBegin()
		{
			Vector3 f = mgr.TargetCamera.transform.forward;
			yaw = Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg;
			// Example: a forward of (0, -1, 0), looking straight down, gives a pitch of 90. A
			// forward of (0, 0, 1) gives a yaw and pitch of 0.
			pitch = -Mathf.Asin(f.y) * Mathf.Rad2Deg;

			// Capture offset from target if one exists
			if (mgr.TargetTransform != null)
			{
				// Without a target the offset is a world position, which OnLateUpdate applies as is.
				relativeOffset = mgr.transform.position - mgr.TargetTransform.position;
			}
			else
			{
				relativeOffset = mgr.transform.position;
			}

			// The cursor is released here because rotation only locks it while the right button is
			// held.
			Cursor.lockState = CursorLockMode.None;
			Cursor.visible = true;
		}

		public override void OnInterrupt()
		{
			Cursor.lockState = CursorLockMode.None;
			Cursor.visible = true;
		}

		public override void OnUpdate()
		{
			if (lookAction == null || moveAction == null) return;

			bool rmb = Mouse.current != null && Mouse.current.rightButton.isPressed;

			HandleRotation(rmb);
			HandleMovement();
		}
		
		public override void OnLateUpdate()
		{
			base.OnLateUpdate();

			if (mgr.TargetTransform != null)
			{
				mgr.transform.position = mgr.TargetTransform.position + relativeOffset;
			}
			else
			{
				mgr.transform.position = relativeOffset;
			}
		}

		private void HandleRotation(bool rmb)
		{
			if (rmb)
			{
				if (Cursor.lockState != CursorLockMode.Locked)
				{
					Cursor.lockState = CursorLockMode.Locked;
					Cursor.visible = false;
				}

				Vector2 raw = lookAction.ReadValue<Vector2>();
				// 120 degrees per second per unit of look input. Pitch is inverted so that upward
				// input raises the view.
				yaw += raw.x * 120f * Time.deltaTime;
				pitch -= raw.y * 120f * Time.deltaTime;
				// Clamping short of ±90 keeps Euler yaw stable near straight up or down.
				pitch = Mathf.Clamp(pitch, -89f, 89f);
				mgr.TargetCamera.transform.rotation = Quaternion.Euler(pitch, yaw, 0f);
			}
			else
			{
				if (Cursor.lockState != CursorLockMode.None)
				{
					Cursor.lockState = CursorLockMode.None;
					Cursor.visible = true;
				}
			}
		}

		private void HandleMovement()
		{
			Vector2 raw = moveAction.ReadValue<Vector2>();
			float vertical = 0f;

			if (Keyboard.current != null)
			{
				if (Keyboard.current.qKey.isPressed) vertical -= 1f;
				if (Keyboard.current.eKey.isPressed) vertical += 1f;
			}

			// A squared threshold of 0.0001 ignores stick input below a magnitude of 0.01.
			if (raw.sqrMagnitude < 0.0001f && Mathf.Approximately(vertical, 0f))
				return;

			var camTransform = mgr.TargetCamera.transform;

			float boostFactor = (cameraBoostAction != null && cameraBoostAction.IsPressed()) ? 2f : 1f;
			// 10 units per second, or 20 units per second with boost. At 60 fps with full forward
			// input and no boost, that is about 0.17 units per frame.
			float moveSpeed = 10f * boostFactor;
			
			Vector3 forward = camTransform.forward.normalized;
			Vector3 right = camTransform.right.normalized;
			// The camera's forward includes pitch, so forward input moves along the view, while Q
			// and E use world up.
			Vector3 horizontal = moveSpeed * Time.deltaTime * (forward * raw.y + right * raw.x);
			Vector3 verticalMove = moveSpeed * Time.deltaTime * vertical * Vector3.up;
			
			// Movement changes the offset rather than position, so the camera keeps following a
			// moving target in OnLateUpdate, or moves to it as a world position without a target.
			relativeOffset += horizontal + verticalMove;
		}
	}

}
