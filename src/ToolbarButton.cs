/*
 * Toolbar button with a keybinding label and an icon, made from an Addressables prefab. After the
 * first successful load, CreateAsync reuses the cached ToolbarButton component and instantiates a
 * new copy on each call. A missing prefab or a prefab without the component throws an exception.
 * The setters skip a missing label or icon reference, and SetIcon also skips a null sprite.
 */
using ZenleVia.UnityUtils.Common.Attributes;
using System;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;

namespace ZenleVia.PlanetFactory
{
	public class ToolbarButton : Button
	{
		[SerializeField] private TMP_Text keybindingText;
		[SerializeField] private Image iconImage;

		private static ToolbarButton prefab;

		public void SetKeybindingText(string text)
		{
			if (keybindingText != null)
			{
				keybindingText.text = text;
			}
		}

		public void SetIcon(Sprite icon)
		{
			if (iconImage != null && icon != null)
				iconImage.sprite = icon;
		}

		public void SetName(string name)
		{
			gameObject.name = $"ToolbarButton_{name}";
		}

		public static async Task<ToolbarButton> CreateAsync()
		{
			if (prefab == null)
			{
				var handle = Addressables.LoadAssetAsync<GameObject>("ToolbarButton");
				GameObject prefabGO = await handle.Task;
				if (prefabGO == null)
					throw new Exception("ToolbarButton prefab not found");
				if (!prefabGO.TryGetComponent(out prefab))
					throw new Exception("ToolbarButton component missing on prefab");
			}

			return Instantiate(prefab);
		}
	}
}
