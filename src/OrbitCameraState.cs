using UnityEngine;
using UnityEngine.InputSystem;
using ZenleVia.UnityUtils.Input;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Orbits the follow point with momentum-driven yaw and pitch, roll and smoothed zoom, and
    /// keeps its offsets, roll and distance between activations so re-entering restores the last
    /// view.
    /// </summary>
    public class OrbitCameraState : CameraManager.CameraState
    {
        InputAction moveAction, rollAction, cameraBoostAction;

        // --- Variables ---

        // Momentum accumulators
        float currentRoll;
        Vector2 rotationVelocity = Vector2.zero; // Angular velocity accumulator

        float currentDistance;
        float targetDistance;
        float zoomVelocity;
        Vector3 followVelocity = Vector3.zero;
        Vector3 cameraVelocity = Vector3.zero;

        bool isRolling = false;

        bool keepRelativeRotation = false;
        Quaternion initialOffset = Quaternion.identity;
        Quaternion currentOffset = Quaternion.identity; 

        private bool hasSavedState = false;
        private Quaternion savedInitialOffset;
        private Quaternion savedCurrentOffset;
        private float savedRoll;
        private float savedDistance;


        // --- State ---

        public OrbitCameraState(CameraManager manager) : base(manager) { }

        /// <summary>
        /// The cursor is freed because orbiting is driven by the Move action, not mouse look; it is
        /// hidden only while roll is held.
        /// </summary>
        public override void OnBegin()
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;

            // HoldRoll is registered for Started and Canceled so one handler sees both press and
            // release and can toggle isRolling.
            InputManager.Instance.RegisterActionCallback("HoldRoll", OnSetRoll, InputActionPhase.Started);
            InputManager.Instance.RegisterActionCallback("HoldRoll", OnSetRoll, InputActionPhase.Canceled);
            InputManager.Instance.RegisterActionCallback("MouseRoll", OnMouseRoll, InputActionPhase.Performed);
            InputManager.Instance.RegisterActionCallback("Zoom", OnZoom, InputActionPhase.Performed);

            moveAction = InputManager.Instance["Move"];
            rollAction = InputManager.Instance["Roll"];
            cameraBoostAction = InputManager.Instance["CameraBoost"];

            // Only the first activation uses defaults; after any interrupt the saved view wins, so
            // the 10 unit default distance applies just once.
            if (hasSavedState)
            {
                // Restore the view from the last time this state was active
                initialOffset = savedInitialOffset;
                currentOffset = savedCurrentOffset;
                currentRoll = savedRoll;
                currentDistance = targetDistance = savedDistance;
            }
            else
            {
                currentDistance = targetDistance = 10f;
                currentOffset = Quaternion.identity;
                currentRoll = 0f;

                // With relative rotation on, the current follow rotation is expressed relative to
                // the target, so the view does not jump when tracking starts.
                if (mgr.TargetTransform != null && keepRelativeRotation)
                {
                    initialOffset = Quaternion.Inverse(mgr.TargetTransform.rotation) * mgr.FollowTransform.rotation;
                }
            }
        }

        /// <summary>
        /// Every callback registered in OnBegin must be removed here with the same phase, or a
        /// later OnBegin would add a duplicate and input would apply twice.
        /// </summary>
        public override void OnInterrupt()
        {
            base.OnInterrupt();
            InputManager.Instance.UnregisterActionCallback("HoldRoll", OnSetRoll, InputActionPhase.Started);
            InputManager.Instance.UnregisterActionCallback("HoldRoll", OnSetRoll, InputActionPhase.Canceled);
            InputManager.Instance.UnregisterActionCallback("MouseRoll", OnMouseRoll, InputActionPhase.Performed);
            InputManager.Instance.UnregisterActionCallback("Zoom", OnZoom, InputActionPhase.Performed);
            // The release of HoldRoll is no longer heard, so rolling stops here.
            isRolling = false;

            // currentDistance is saved rather than targetDistance, so a zoom still smoothing when
            // interrupted resumes from where it visibly was.
            savedInitialOffset = initialOffset;
            savedCurrentOffset = currentOffset;
            savedRoll = currentRoll;
            savedDistance = currentDistance;
            hasSavedState = true;
        }

        /// <summary>
        /// Input and momentum are integrated here while transforms are written in OnLateUpdate,
        /// after the target has moved this frame, which avoids a one-frame lag.
        /// </summary>
        public override void OnUpdate()
        {
            HandleMomentumMovement();
            HandleRoll();
            HandleZoom();
        }

        public override void OnLateUpdate()
        {
            // Without a target nothing is moved, but momentum and zoom from OnUpdate keep
            // accumulating.
            if (mgr.TargetTransform == null) return;

            // Smooth Follow Position
            mgr.FollowTransform.position = Vector3.SmoothDamp(mgr.FollowTransform.position, mgr.TargetTransform.position, ref followVelocity, mgr.FollowSmoothTime);

            // Calculate Final Rotation
            // Combine Tracking (Initial Offset relative to Target) + Player Control (Current Offset)

            // If we are keeping rotation relative to planet:
            // Note: We apply the rotation to the FollowTransform which represents the "World/Horizon" in this mode

            // Combine player controls with the initial relative rotation offset.
            // 'currentOffset' represents player input deltas (deviation from start).
            // 'initialOffset' represents rotational bias for tracking.
            if (keepRelativeRotation)
            {
                // The follow point only takes the target's rotation in relative mode; otherwise it
                // keeps its own rotation and only its position follows.
                mgr.FollowTransform.rotation = mgr.TargetTransform.rotation * initialOffset * currentOffset;
            }
            
            // Calculate target position in local space (Spherical coordinates)
            Vector3 offsetDirection = mgr.TargetTransform.rotation * initialOffset * currentOffset * Vector3.back;
            // Vector3.back puts the camera behind the follow point; at distance 10 with identity
            // rotations the goal is 10 units along -Z.
            Vector3 goalPos = mgr.FollowTransform.position + (offsetDirection * currentDistance);

            // Smooth Position
            mgr.transform.position = Vector3.SmoothDamp(mgr.transform.position, goalPos, ref cameraVelocity, mgr.FollowSmoothTime);

            // Apply Roll
            Vector3 tiltAxis = (mgr.transform.position - mgr.FollowTransform.position).normalized;
            // Roll is applied around the actual smoothed camera-to-follow axis, not the goal axis,
            // so it stays centred on the view while position catches up.
            Quaternion rollRot = Quaternion.AngleAxis(currentRoll, tiltAxis);

            mgr.TargetCamera.transform.rotation = rollRot * Quaternion.LookRotation(
                mgr.FollowTransform.position - mgr.transform.position,
                mgr.FollowTransform.up
            );
        }

        // --- Logic ---

        void HandleMomentumMovement()
        {
            // Input is negated so pushing a direction appears to move the world that way.
            Vector2 moveInput = -moveAction.ReadValue<Vector2>();
            // Boost doubles acceleration, rotation speed and drag together, so top speed rises but
            // coasting stops sooner.
            float boost = cameraBoostAction.IsPressed() ? 2f : 1f;
            float acceleration = mgr.Acceleration * boost;

            // 1. Accelerate Velocity (Increase angular velocity based on input)
            if (moveInput.sqrMagnitude > 0.01f)
            {
                // The 0.01 squared threshold, about 0.1 stick magnitude, ignores stick drift.
                rotationVelocity += moveInput * acceleration * Time.deltaTime;
            }

            // 2. Apply Rotation if Moving
            if (rotationVelocity.sqrMagnitude > 0.001f)
            {
                // Factor in time/speed once
                float speedFactor = mgr.RotationSpeed * boost * Time.deltaTime;

                // Calculate rotation axes based on current render state
                Vector3 localUp = currentOffset * Vector3.up;       // Axis for Horizontal movement (Yaw)
                // Axes are taken from the current offset so yaw and pitch stay relative to the
                // present view rather than world axes.
                Vector3 localRight = currentOffset * Vector3.right; // Axis for Vertical movement (Pitch)
                Vector3 viewDir = currentOffset * Vector3.back;     // Axis the camera rolls around

                // Apply Roll offset to axes to ensure correct feel when rolled
                Quaternion rollOffset = Quaternion.AngleAxis(currentRoll, viewDir);

                // Create delta rotations
                Quaternion deltaYaw = Quaternion.AngleAxis(rotationVelocity.x * speedFactor, rollOffset * localUp);
                // Pitch is negated so positive vertical input tilts the view upward after the
                // input negation above.
                Quaternion deltaPitch = Quaternion.AngleAxis(-rotationVelocity.y * speedFactor, rollOffset * localRight);

                // Deltas premultiply so they rotate in the frame built from the rolled axes above.
                currentOffset = deltaYaw * deltaPitch * currentOffset;

                // Prevent drift
                currentOffset = Quaternion.Normalize(currentOffset);

                // 3. Apply Drag (Decay velocity)
                rotationVelocity = Vector2.Lerp(rotationVelocity, Vector2.zero, Time.deltaTime * mgr.Drag * boost);
            }
            else
            {
                // Full stop if velocity is negligible
                rotationVelocity = Vector2.zero;
            }
        }

        void HandleRoll()
        {
            float rollInput = rollAction.ReadValue<float>();
            // Mathf.Repeat keeps the roll in 0..360; mouse roll below does not wrap it.
            if (Mathf.Approximately(rollInput, 0)) return;

            currentRoll = Mathf.Repeat(currentRoll + (rollInput * mgr.RollSpeed * Time.deltaTime), 360);
        }

        void HandleZoom()
        {
            currentDistance = Mathf.SmoothDamp(currentDistance, targetDistance, ref zoomVelocity, mgr.ZoomSmoothTime);
        }

        void OnZoom(InputAction.CallbackContext ctx)
        {
            float zoomInput = -ctx.ReadValue<float>();
            // Scroll delta is scaled by deltaTime and clamped on the target, so currentDistance
            // only eases toward a value within Min and MaxDistance.
            targetDistance = Mathf.Clamp(targetDistance + (zoomInput * mgr.ZoomSpeed * Time.deltaTime), mgr.MinDistance, mgr.MaxDistance);
        }

        void OnMouseRoll(InputAction.CallbackContext ctx)
        {
            // Mouse movement only rolls while HoldRoll is held.
            if (!isRolling) return;

            Vector2 mouseInput = ctx.ReadValue<Vector2>();
            // Mouse roll remains rate-based for stability
            currentRoll += mouseInput.x * mgr.RollSpeed * Time.deltaTime;
        }

        void OnSetRoll(InputAction.CallbackContext ctx)
        {
            // ctx.started is true for the Started phase and false for Canceled, the only two
            // phases registered.
            isRolling = ctx.started;
            Cursor.visible = !isRolling;
        }

        /// <summary>
        /// Sets whether the camera should keep its rotation relative to the planet surface,
        /// or just relative to the player.
        /// </summary>
        public void SetRelativeRotation(bool value)
        {
            keepRelativeRotation = value;

            // Re-calculate offset if toggling on mid-flight
            if (mgr.TargetTransform != null && keepRelativeRotation)
            {
                // Captured when toggled so the current view becomes the baseline; toggling off
                // leaves the old offset, which is still used in the camera direction.
                initialOffset = Quaternion.Inverse(mgr.TargetTransform.rotation) * mgr.FollowTransform.rotation;
            }
        }
    }
}
