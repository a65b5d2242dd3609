/*
 * Static entry point that shows popups through one PopupWindowUI. On first use it finds that
 * window in the scene or instantiates it from an Addressables prefab. Each ShowPopup variant
 * awaits lazy initialization, returns silently if initialization did not succeed, and then pushes
 * a PopupAction onto the window's stack. The methods are async void, so callers cannot await them,
 * and a popup appears only after loading finishes.
 */
using System;
using System.Threading.Tasks;
using ZenleVia.Logging;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace ZenleVia.PlanetFactory
{
	public static class PopupHelper
	{
		/// <summary>
		/// Shared by overlapping callers so the lookup or load runs once, with later callers
		/// awaiting the same task.
		/// </summary>
		private static Task initializationTask;
		private static bool isInitialized = false;
		private static PopupWindowUI popupInstance;

		private const string POPUP_PREFAB_ADDRESS = "PopupWindowUI";

		private static async Task InitializeAsync()
		{
			if (isInitialized && popupInstance != null)
				return;

			if (initializationTask != null)
			{
				await initializationTask;
				return;
			}

			initializationTask = InternalInitializeAsync();
			await initializationTask;
		}

		private static async Task InternalInitializeAsync()
		{
			popupInstance = UnityEngine.Object.FindFirstObjectByType<PopupWindowUI>();

			if (popupInstance == null)
			{
				var handle = Addressables.LoadAssetAsync<GameObject>(POPUP_PREFAB_ADDRESS);
				GameObject prefab = await handle.Task;

				if (prefab == null)
				{
					DLogger.LogError($"Failed to load PopupWindowUI prefab at address '{POPUP_PREFAB_ADDRESS}'.");
					// In this case isInitialized stays false, so the ShowPopup methods return
					// without showing anything. The finished task is kept, and later calls await
					// it again.
					return;
				}

				GameObject instance = UnityEngine.Object.Instantiate(prefab);
				popupInstance = instance.GetComponent<PopupWindowUI>();
			}

			isInitialized = true;
		}

		public static async void ShowPopup(string title, string content)
		{
			if (popupInstance == null)
				await InitializeAsync();

			if (!isInitialized)
				return;

			var action = new PopupWindowUI.PopupAction(title, content);
			popupInstance.PushAction(action);
		}

		public static async void ShowPopup(string title, string content, Action<bool> resultCallback, string closeButtonText = "Close", string acceptButtonText = "Accept")
		{
			if (popupInstance == null)
				await InitializeAsync();

			if (!isInitialized)
				return;

			var action = new PopupWindowUI.PopupAction(title, content, resultCallback, closeButtonText, acceptButtonText);
			popupInstance.PushAction(action);
		}

		public static async void ShowInputPopup(string title, string content, Action<bool> result, Action<string> inputResult, 
			string closeButtonText = "Close", string acceptButtonText = "Accept")
		{
			if (popupInstance == null)
				await InitializeAsync();

			if (!isInitialized)
				return;

			var action = new PopupWindowUI.PopupAction(title, content, result, inputResult, closeButtonText: closeButtonText, acceptButtonText: acceptButtonText);
			popupInstance.PushAction(action);
		}
	}
}
