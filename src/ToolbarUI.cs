/*
 * Builds the toolbar and swaps its button sets as the local player's action stack changes mode.
 * When the local player is ready, it takes the stack's PopAction as the exit action, listens for
 * actions beginning, registers the Cancel key and builds the default buttons from the inspector
 * bindings. Each begun action hides every set. Build and attack mode create their buttons on first
 * entry and show them, and default mode shows the default set. Key presses reach buttons through a
 * map from input action to button, and Cancel pops the mode only while build or attack mode is
 * active.
 */
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.UnityUtils.Common.Attributes;
using ZenleVia.UnityUtils.Input;
using ZenleVia.UnityUtils.Runtime.ActionStacks;
using ZenleVia.UnityUtils.Runtime.ActionStacks.Actions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ZenleVia.PlanetFactory
{
	public class ToolbarUI : MonoBehaviour
	{
		[System.Serializable]
		public struct DefaultToolbarBinding
		{
			public string name;
			public Sprite icon;
			public string inputActionName;
			/// <summary>
			/// Holds a type name that Type.GetType resolves when the toolbar is built. A name that
			/// does not resolve adds no behaviour component.
			/// </summary>
			[TypeSelector(typeof(ToolbarButtonAction), false)] public string behaviourType;
		}
		[SerializeField] private DefaultToolbarBinding[] defaultToolbarBindings;

		/// <summary>
		/// Lets a key press find its button. Only bindings that have an input action name get an
		/// entry.
		/// </summary>
		private readonly Dictionary<InputAction, ToolbarButton> buttonMap = new();
		private readonly List<ToolbarButton> defaultButtons = new();
		private readonly List<ToolbarButton> buildModeButtons = new();
		private readonly List<ToolbarButton> attackModeButtons = new();

		/// <summary>
		/// Set to the player's ActionStack.PopAction. Both mode exit buttons and Cancel call it.
		/// </summary>
		private System.Action exitModeAction;
		
		/// <summary>
		/// True only while the last begun action is build or attack mode.
		/// </summary>
		private bool cancelEnabled = false;

		private async void InitializeDefaultToolbar()
		{
			// A rebuild starts from nothing, emptying the children, the key map and all three
			// button lists.
			ClearChildren();
			buttonMap.Clear();
			defaultButtons.Clear();
			// The mode buttons are children too; they are made again on the mode's next entry.
			buildModeButtons.Clear();
			attackModeButtons.Clear();

			try
			{
				foreach (DefaultToolbarBinding binding in defaultToolbarBindings)
				{
					InputAction inputAction = null;

					if (!string.IsNullOrEmpty(binding.inputActionName))
					{
						// OnDisable removes the callback, so a rebuild after enabling again adds it
						// once.
						InputManager.Instance.RegisterActionCallback(binding.inputActionName, OnToolbarKeyPressed, InputActionPhase.Performed);
						inputAction = InputManager.Instance.GetAction(binding.inputActionName);
					}

					// Buttons are created one at a time, each awaited, so their order follows the
					// bindings array.
					ToolbarButton button = await CreateToolbarButtonAsync(
						binding.name,
						binding.icon,
						GetKeybindingDisplayName(inputAction),
						behaviorType: Type.GetType(binding.behaviourType));

					// Dictionary.Add throws on a repeated input action. The catch below then logs
					// the error, and the remaining bindings are not built.
					if (inputAction != null)
						buttonMap.Add(inputAction, button);

					defaultButtons.Add(button);
					inputAction = null;
				}
			}
			catch (Exception ex)
			{
				Debug.LogError($"Failed to initialize toolbar: {ex}");
			}
		}

		private async Task InitializeBuildModeToolbar(BuildMode buildMode)
		{
			TileContentDatabase tileContentDB = TileContentDatabase.Instance;

			// Buttons are built only on the first entry. Later entries reuse the list until
			// InitializeDefaultToolbar empties it on a rebuild.
			if (buildModeButtons.Count == 0)
			{
				ToolbarButton exitBtn = await CreateToolbarButtonAsync("Exit Build Mode", null, "Esc", exitModeAction);
				buildModeButtons.Add(exitBtn);

				foreach (TileContentData tcData in tileContentDB.AllData)
				{
					// Only content whose prefab implements IStructure gets a button, and its
					// display name also serves as the keybinding label.
					if (tcData.Prefab is not IStructure)
						continue;

					// Each lambda captures its own loop variable, so each button selects its own
					// structure ID.
					ToolbarButton button = await CreateToolbarButtonAsync(tcData.DisplayName, tcData.Icon, tcData.DisplayName, (_) => buildMode.SelectStructure(tcData.ID));
					buildModeButtons.Add(button);
				}
			}

			ShowAll(buildModeButtons);
		}

		private async Task InitializeAttackModeToolbar(AttackMode attackMode)
		{
			ItemDatabase itemDB = ItemDatabase.Instance;

			if (attackModeButtons.Count == 0)
			{
				ToolbarButton exitBtn = await CreateToolbarButtonAsync("Exit Attack Mode", null, "Esc", exitModeAction);
				attackModeButtons.Add(exitBtn);

				foreach (ItemData itemData in itemDB.AllData)
				{
					// Only weapon items get buttons, and each one sets the weapon by its item ID.
					if (itemData is not WeaponItemData)
						continue;

					ToolbarButton button = await CreateToolbarButtonAsync(itemData.Name, itemData.Icon, itemData.Name, (_) => attackMode.SetWeapon(itemData.ItemID));

					attackModeButtons.Add(button);
				}
			}

			ShowAll(attackModeButtons);
		}

		private void OnEnable()
		{
			PlayerManager.Instance.OnLocalPlayerReady += OnLocalPlayerReady;
		}

		private void OnDisable()
		{
			// The singleton and the player are each checked, because either may be null when the
			// component is disabled.
			NetworkPlayer localPlayer = PlayerManager.Instance != null ? PlayerManager.Instance.GetLocalPlayer() : null;
			ActionStack stack = localPlayer != null ? localPlayer.ActionStack : null;

			if (stack != null)
				stack.OnActionBegun -= HandleActionBegun;

			if(PlayerManager.Instance != null)
				PlayerManager.Instance.OnLocalPlayerReady -= OnLocalPlayerReady;

			// OnEnable's ready handler registers these again.
			if (InputManager.Instance != null)
			{
				InputManager.Instance.UnregisterActionCallback("Cancel", OnCancelPressed, InputActionPhase.Canceled);
				foreach (DefaultToolbarBinding binding in defaultToolbarBindings)
					if (!string.IsNullOrEmpty(binding.inputActionName))
						InputManager.Instance.UnregisterActionCallback(binding.inputActionName, OnToolbarKeyPressed, InputActionPhase.Performed);
			}
		}

		private void OnLocalPlayerReady(NetworkPlayer player)
		{
			exitModeAction = player.ActionStack.PopAction;

			player.ActionStack.OnActionBegun += HandleActionBegun;

			// Cancel is handled in its Canceled phase, which for a button action comes on release.
			InputManager.Instance.RegisterActionCallback("Cancel", OnCancelPressed, InputActionPhase.Canceled);

			InitializeDefaultToolbar();
		}

		private void OnCancelPressed(InputAction.CallbackContext context)
		{
			if (!enabled)
				return;

			if (cancelEnabled)
			{
				exitModeAction?.Invoke();
			}
		}

		private async void HandleActionBegun(IAction action)
		{
			// Every set is hidden first, so only the set for the new action is shown. Any other
			// action type leaves the toolbar empty.
			HideAll(defaultButtons);
			HideAll(buildModeButtons);
			HideAll(attackModeButtons);

			cancelEnabled = false;

			switch (action)
			{
				case BuildMode buildMode:
					cancelEnabled = true;
					await InitializeBuildModeToolbar(buildMode);
					break;
				case AttackMode attackMode:
					cancelEnabled = true;
					await InitializeAttackModeToolbar(attackMode);
					break;
				case DefaultMode defaultMode:
					ShowAll(defaultButtons);
					break;
			}
		}

		private void OnToolbarKeyPressed(InputAction.CallbackContext context)
		{
			if (!enabled)
				return;

			if (buttonMap.TryGetValue(context.action, out var button))
			{
				// Invoking onClick runs the behaviour's PerformAction and any added listener, just
				// as a mouse click would.
				button.onClick?.Invoke();
			}
		}

		private void ClearChildren()
		{
			for (int i = 0; i < transform.childCount; i++)
			{
				Destroy(transform.GetChild(i).gameObject);
			}
		}

		private string GetKeybindingDisplayName(InputAction inputAction)
		{
			if (inputAction == null)
				return "";

			var bindings = inputAction.bindings;
			// Only the first binding's display string is used, and an action with no bindings gets
			// an empty label.
			return bindings.Count > 0
				? bindings[0].ToDisplayString()
				: "";
		}

		private void HideAll(IEnumerable<ToolbarButton> buttons)
		{
			foreach (var button in buttons)
				button.gameObject.SetActive(false);
		}

		private void ShowAll(IEnumerable<ToolbarButton> buttons)
		{
			foreach (var button in buttons)
				button.gameObject.SetActive(true);
		}

		private async Task<ToolbarButton> CreateToolbarButtonAsync(string name, Sprite icon, string keybindingText, Action<ToolbarButton> onClick = null, Type behaviorType = null)
		{
			ToolbarButton button = await ToolbarButton.CreateAsync();
			// Passing false to SetParent keeps the prefab's local layout values under the toolbar.
			button.transform.SetParent(transform, false);
			button.SetName(name);
			button.SetIcon(icon);
			button.SetKeybindingText(keybindingText);

			// Types not derived from ToolbarButtonAction are skipped without a message.
			if (behaviorType != null && typeof(ToolbarButtonAction).IsAssignableFrom(behaviorType))
			{
				ToolbarButtonAction action = button.gameObject.AddComponent(behaviorType) as ToolbarButtonAction;
				action.Setup(button);
			}

			if (onClick != null)
				button.onClick.AddListener(() => onClick(button));

			return button;
		}

		private async Task<ToolbarButton> CreateToolbarButtonAsync(string name, Sprite icon, string keybindingText, System.Action onClick, Type behaviorType = null)
		{
			// Wraps a parameterless callback so both overloads share one creation path. The exit
			// buttons pass the stack's PopAction here.
			return await CreateToolbarButtonAsync(name, icon, keybindingText, onClick != null ? (_) => onClick() : null, behaviorType);
		}
	}
}
