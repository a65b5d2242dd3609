/*
 * Runs the scene camera as a stack of camera states, with one cached state object per state type.
 * The states read the target, the camera and the tuning values kept here, and they move the camera
 * and this transform. On enable the manager starts in orbit mode and listens for planet selection.
 * Each new planet pushes orbit mode and retargets it. Other code switches modes through PushState
 * or ToggleMode and retargets through SetTarget.
 */
using System;
using System.Collections.Generic;
using ZenleVia.Logging;
using ZenleVia.UnityUtils.Common.Attributes;
using ZenleVia.UnityUtils.Input;
using ZenleVia.UnityUtils.Runtime.ActionStacks;
using ZenleVia.UnityUtils.Runtime.ActionStacks.Actions;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ZenleVia.PlanetFactory
{
	public class CameraManager : ActionStackBase<CameraManager.CameraState>
	{
		private static readonly DLogCategory LogCategory = new DLogCategory("CameraManager", Color.aliceBlue);

		private static CameraManager _instance;
		/// <summary>
		/// Returns null outside play mode. Otherwise it falls back to a scene search when no
		/// instance has registered itself in Awake.
		/// </summary>
		public static CameraManager Instance { get {
				if (!Application.isPlaying)
					return null;
				if (_instance == null)
					_instance = FindFirstObjectByType<CameraManager>();
				return _instance;
			}}

		[Header("Camera")]
		[field: SerializeField, ReadOnlyField] public Camera TargetCamera { get; private set; }
		[field: SerializeField, ReadOnlyField] public Transform FollowTransform { get; private set; }
		[field: SerializeField, ReadOnlyField] public Transform TargetTransform { get; private set; }

		[Header("Movement & Inertia")]
		[field: SerializeField] public float RotationSpeed { get; private set; } = 50f;
		[field: SerializeField] public float Acceleration { get; private set; } = 10f;

		[field: SerializeField] public float Drag { get; private set; } = 6f;
		[field: SerializeField] public float RollSpeed { get; private set; } = 50f;

		[Header("Follow Settings")]
		[field: SerializeField] public float FollowSmoothTime { get; private set; } = 0.15f;


		[Header("Zoom Settings")]
		[field: SerializeField] public float ZoomSpeed { get; private set; } = 5f;
		[field: SerializeField] public float MinDistance { get; private set; } = 2f;
		[field: SerializeField] public float MaxDistance { get; private set; } = 50f;
		[field: SerializeField] public float ZoomSmoothTime { get; private set; } = 0.15f;

		[Header("Fit Settings")]
		[field: SerializeField] public float FitPadding { get; private set; } = 1.2f;

		// Cache for states
		private readonly Dictionary<Type, CameraState> stateCache = new();

		private void Awake()
		{
			if (_instance != null && _instance != this)
			{
				// Only the duplicate component is destroyed, not its GameObject.
				Destroy(this);
				return;
			}
			_instance = this;
		}

		private void OnEnable()
		{
			if (!TargetCamera)
				TargetCamera = GetComponentInChildren<Camera>();
			if (!FollowTransform)
				FollowTransform = new GameObject("CameraFollowTarget").transform;

			// Orbit is pushed before subscribing. PushState skips the push when orbit is already
			// current, for example on a later re-enable.
			PushState<OrbitCameraState>();

			InteractionManager.Instance.OnSelectedPlanetChanged += OnSelectedPlanetChanged;
		}

		private void OnDisable()
		{
			InteractionManager.Instance.OnSelectedPlanetChanged -= OnSelectedPlanetChanged;
		}

		private void OnSelectedPlanetChanged(NetworkPlanet newPlanet)
		{
			if(!newPlanet)
				return;

			// The push has to come before SetTarget, because SetTarget only adjusts the relative
			// rotation when orbit is the current action.
			PushState<OrbitCameraState>();
			SetTarget(newPlanet.transform, true);
		}

		// Helper to change target outside the state
		public void SetTarget(Transform target, bool keepRelativeRotation)
		{
			TargetTransform = target;

			// Other states just see the new TargetTransform on their next update.
			if (CurrentAction is OrbitCameraState orbit)
				orbit.SetRelativeRotation(keepRelativeRotation);
		}

		// Helper to switch modes outside the state
		public void PushState<TState>() where TState : CameraState, IAction
		{
			var t = typeof(TState);

			// Allow generics (concrete) but blocking specific base types
			if (t.IsAbstract || t.IsInterface)
			{
				DLogger.LogWarning($"Cannot switch to abstract class or interface '{t.Name}'", this, LogCategory);
				return;
			}

			// Each type is created once, with the manager as the only constructor argument, and
			// then reused, so a state keeps its fields between pushes. Types pushed this way need
			// a public constructor taking just a CameraManager.
			if (!stateCache.TryGetValue(t, out var s))
			{
				s = (CameraState)Activator.CreateInstance(t, new object[] { this });
				stateCache.Add(t, s);
			}

			// Pushing the state that is already running is a no-op, so repeated calls do not stack
			// duplicates.
			if (CurrentAction == s)
				return;

			PushAction(s);
		}

		public void ToggleMode()
		{
			if (CurrentAction is FreeCamState)
				PushState<OrbitCameraState>();
			else
				PushState<FreeCamState>();
		}

		public abstract class CameraState : ZenleVia.UnityUtils.Runtime.ActionStacks.Actions.Action
		{
			protected readonly CameraManager mgr;

			/// <summary>
			/// Camera states never report themselves done, so one stays current until another is
			/// pushed.
			/// </summary>
			public override bool IsDone => false;

			public CameraState(CameraManager manager) => mgr = manager;
		}
	}
}
