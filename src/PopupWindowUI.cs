/*
 * Popup window driven by a stack of PopupAction entries from ActionStackBase. When the base begins
 * an action, the panel is filled from it. A button click marks the current action done, passing
 * the button's result and, for input popups, the field text. When a pop leaves the stack empty,
 * the panel is hidden. The cancel button's label shows how many further popups are waiting. Awake
 * keeps the object across scene loads and hides the panel, but only when every inspector reference
 * is set.
 */
using System;
using ZenleVia.UnityUtils.Runtime.ActionStacks;
using ZenleVia.UnityUtils.Runtime.ActionStacks.Actions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZenleVia.PlanetFactory
{
	public class PopupWindowUI : ActionStackBase<PopupWindowUI.PopupAction>
	{
		[Header("UI References")]
		[SerializeField] private GameObject popupPanel;
		[Header("UI References | Buttons")]
		[SerializeField] private Button cancelButton;
		[SerializeField] private Button acceptButton;

		[Header("UI References | Text")]
		[SerializeField] private TMP_Text titleText;
		[SerializeField] private TMP_Text contentText;

		[Header("UI References | Input Field")]
		[SerializeField] private TMP_InputField inputField;

		private void Awake()
		{
			// With any reference missing it returns early, so the object is neither kept across
			// loads nor hidden.
			if (popupPanel == null || titleText == null || contentText == null || cancelButton == null || acceptButton == null || inputField == null)
			{
				Debug.LogError("PopupWindowUI is not properly set up. Assign all references in inspector.");
				return;
			}
			DontDestroyOnLoad(gameObject);

			HidePopup();
		}

		private void OnEnable()
		{
			OnActionBegun += HandleActionBegun;
			OnActionPopped += HandleActionPopped;

			// RemoveAllListeners in OnDisable pairs with these calls, so repeated enable cycles
			// leave one listener per button.
			acceptButton.onClick.AddListener(() => HandleButtonClicked(true));
			cancelButton.onClick.AddListener(() => HandleButtonClicked(false));

			// Accept button starts hidden
			acceptButton.gameObject.SetActive(false);
		}

		private void OnDisable()
		{
			// Remove action queue listeners
			OnActionBegun -= HandleActionBegun;
			OnActionPopped -= HandleActionPopped;

			// Remove button listeners
			acceptButton.onClick.RemoveAllListeners();
			cancelButton.onClick.RemoveAllListeners();
		}

		public override void PushAction(PopupAction action, bool reinitializeAction = true)
		{
			base.PushAction(action, reinitializeAction);	
		}

		private void HandleActionBegun(IAction action)
		{
			if (action is PopupAction popupAction)
			{
				DisplayPopup(popupAction);
			}
		}

		private void HandleButtonClicked(bool result)
		{
			// Clicks are ignored while the stack is empty.
			if (IsEmpty) return;

			PopupAction action = CurrentActionTyped;

			// Input text is passed only for input popups, and other popups receive null.
			string inputFieldText = action.HasInputCallback ? inputField.text : null;

			action.MarkDone(result, inputFieldText);
		}

		private void HandleActionPopped(IAction action)
		{
			// The panel stays open while any action remains on the stack.
			if (IsEmpty)
			{
				HidePopup();
			}
		}

		private void DisplayPopup(PopupAction action)
		{
			// For example, with three actions on the stack and close text "Close", the cancel
			// button reads "Close (2)".
			string enhancedCloseButtonText = Actions.Count > 1 ? $"{action.CloseButtonText} ({Actions.Count - 1})" : action.CloseButtonText;
			titleText.text = action.Title;
			contentText.text = action.Content;
			acceptButton.GetComponentInChildren<TMP_Text>().text = action.AcceptButtonText;
			cancelButton.GetComponentInChildren<TMP_Text>().text = enhancedCloseButtonText;
			inputField.gameObject.SetActive(action.HasInputCallback);

			if (action.HasInputCallback)
			{
				// The field is cleared and focused each time an input popup appears, so earlier
				// text is not carried into the next popup.
				inputField.text = "";
				if (inputField.placeholder is TMP_Text placeholderTMP)
					placeholderTMP.text = action.InputFieldPlaceholderText;
				inputField.ActivateInputField();
			}

			// Accept is shown only when the action has a result or input callback, so plain popups
			// offer only the close button.
			acceptButton.gameObject.SetActive(action.HasResultCallback || action.HasInputCallback);

			popupPanel.SetActive(true);
		}

		private void HidePopup() => popupPanel.SetActive(false);

		/// <summary>
		/// One popup request: its texts, optional callbacks and a done flag that the stack reads
		/// through IsDone.
		/// </summary>
		public class PopupAction : ZenleVia.UnityUtils.Runtime.ActionStacks.Actions.Action
		{
			private const string CLOSE_BUTTON_TEXT = "Close";
			private const string ACCEPT_BUTTON_TEXT = "Accept";
			private const string INPUTFIELD_PLACEHOLDER_TEXT = "Input here...";

			public readonly string Title;
			public readonly string Content;
			public readonly string CloseButtonText = CLOSE_BUTTON_TEXT;
			public readonly string AcceptButtonText = ACCEPT_BUTTON_TEXT;
			public readonly string InputFieldPlaceholderText = INPUTFIELD_PLACEHOLDER_TEXT;
			public readonly bool HasResultCallback;
			public readonly Action<bool> ResultCallback;
			public readonly bool HasInputCallback;
			public readonly Action<string> InputResultCallback;

			public override bool IsDone => isDone;

			private bool isDone = false;

			public PopupAction(string title, string content, string closeButtonText = CLOSE_BUTTON_TEXT)
			{
				Title = title;
				Content = content;
				CloseButtonText = closeButtonText;
			}

			/// <summary>
			/// Chains to the plain constructor for title, content and close text, then turns on the
			/// result callback.
			/// </summary>
			public PopupAction(string title, string content, Action<bool> result, string closeButtonText = CLOSE_BUTTON_TEXT, string acceptButtonText = ACCEPT_BUTTON_TEXT) : this(title, content, closeButtonText)
			{
				HasResultCallback = true;
				ResultCallback = result;
				AcceptButtonText = acceptButtonText;
			}

			/// <summary>
			/// The placeholder parameter comes before the button texts, so callers that skip it
			/// must pass the button texts by name, as PopupHelper does.
			/// </summary>
			public PopupAction(string title, string content, Action<bool> result, Action<string> inputResult, 
				string inputPlaceholderText = INPUTFIELD_PLACEHOLDER_TEXT, string closeButtonText = CLOSE_BUTTON_TEXT, 
				string acceptButtonText = ACCEPT_BUTTON_TEXT) : this(title, content, closeButtonText)
			{
				HasResultCallback = true;
				HasInputCallback = true;
				ResultCallback = result;
				InputResultCallback = inputResult;
				InputFieldPlaceholderText = inputPlaceholderText;
				AcceptButtonText = acceptButtonText;
			}

			public void MarkDone(bool result, string inputFieldText)
			{
				// The result callback runs first, then the input callback, and only after both is
				// isDone set. A null delegate is skipped even when its flag is set.
				if (HasResultCallback) ResultCallback?.Invoke(result);
				if (HasInputCallback) InputResultCallback?.Invoke(inputFieldText);
				isDone = true;
			}
		}
	}
}
