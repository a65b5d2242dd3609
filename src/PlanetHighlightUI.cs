/*
 * Draws a screen-space ring and an info panel over the planet under the pointer, unless that
 * planet is the selected one. The interaction manager's hover and unhover events only store the
 * current planet. Update then rebuilds the ring's position and size and the texts every frame, so
 * the ring follows both camera and planet motion. Awake subscribes to the events and OnDestroy
 * removes them, in each case only if the manager exists at that moment.
 */
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

namespace ZenleVia.PlanetFactory
{
	[RequireComponent(typeof(RectTransform))]
	public class PlanetHighlightUI : MonoBehaviour
	{
		[Header("Highlight Settings")]
		[Tooltip("Padding in pixels added around the planet bounds.")]
		[SerializeField] private Vector2 padding = new Vector2(20f, 20f);

		[Header("References")]
		[SerializeField] private RectTransform highlightContainer = null;
		[SerializeField] private Image highlightImage = null;
		[SerializeField] private TMP_Text planetNameText = null;
		[SerializeField] private TMP_Text planetInfoText = null;

		private Camera cam;

		/// <summary>
		/// Set by a hover event, cleared only by the matching unhover, and read every frame by
		/// Update.
		/// </summary>
		private NetworkPlanet currentHoveredPlanet;

		private void Awake()
		{
			cam = Camera.main;

			gameObject.SetActive(true);
			// The component's own object is forced active so Update keeps running, and only the
			// container is hidden until a planet is hovered.
			SetHighlightVisible(false);

			if (InteractionManager.Instance != null)
			{
				InteractionManager.Instance.OnPlanetHovered += OnPlanetHovered;
				InteractionManager.Instance.OnPlanetUnhovered += OnPlanetUnhovered;
			}
		}

		private void OnDestroy()
		{
			if (InteractionManager.Instance != null)
			{
				InteractionManager.Instance.OnPlanetHovered -= OnPlanetHovered;
				InteractionManager.Instance.OnPlanetUnhovered -= OnPlanetUnhovered;
			}
		}

		private void Update()
		{
			// A hovered planet that is also the selected planet gets no highlight.
			if (currentHoveredPlanet != null && currentHoveredPlanet != InteractionManager.Instance.SelectedPlanet)
			{
				SetHighlightVisible(true);
				UpdateHighlightUI(currentHoveredPlanet);
				UpdateTexts(currentHoveredPlanet);
			}
			else
			{
				SetHighlightVisible(false);
			}
		}

		private void OnPlanetHovered(NetworkPlanet planet)
		{
			currentHoveredPlanet = planet;
		}

		private void OnPlanetUnhovered(NetworkPlanet planet)
		{
			// The planet is compared first so that a late unhover for an older planet does not
			// clear a newer hover.
			if (currentHoveredPlanet == planet)
				currentHoveredPlanet = null;
		}

		private void SetHighlightVisible(bool visible)
		{
			if (highlightContainer != null)
				highlightContainer.gameObject.SetActive(visible);
		}

		// Update the highlight UI size and position based on the planet's world bounds
		private void UpdateHighlightUI(NetworkPlanet planet)
		{
			if (planet == null || cam == null || highlightImage == null || planet.HexSphere == null) return;

			Vector3 planetCenter = planet.transform.position;
			float planetRadius = planet.HexSphere.Radius;

			// Convert planet center to screen space
			Vector3 centerScreen = cam.WorldToScreenPoint(planetCenter);

			// Convert edges in local X & Y to screen space to estimate diameter
			Vector3 edgeX = cam.WorldToScreenPoint(planetCenter + planet.transform.right * planetRadius);
			Vector3 edgeY = cam.WorldToScreenPoint(planetCenter + planet.transform.up * planetRadius);

			// Compute radius in screen space
			float radiusScreen = Mathf.Max(Mathf.Abs(edgeX.x - centerScreen.x), Mathf.Abs(edgeY.y - centerScreen.y));
			radiusScreen += Mathf.Max(padding.x, padding.y) * 0.5f; // add padding

			RectTransform rt = highlightImage.rectTransform;
			// Pixel coordinates from WorldToScreenPoint are assigned directly as the position,
			// which lines up with the screen on a screen-space overlay canvas.
			rt.position = centerScreen;

			// Set RectTransform sizeDelta to diameter
			rt.sizeDelta = new Vector2(radiusScreen * 2f, radiusScreen * 2f);
			rt.localScale = Vector3.one;
		}

		private void UpdateTexts(NetworkPlanet planet)
		{
			if (planetNameText != null)
			{
				PlayerInfo? owner = PlayerManager.Instance.GetPlayerInfo(planet.OwnerClientId);

				// Shows the owner's username when player info exists for the owner client id, and
				// the planet object's name otherwise.
				planetNameText.text = owner.HasValue ? owner.Value.Username.ToString() : planet.name;
			}

			if (planetInfoText != null)
			{
				var builder = new System.Text.StringBuilder();

				builder.AppendLine($"Tiles: {planet.DamageManager.RemainingTiles} / {planet.DamageManager.TotalTiles}");
				// The fraction is multiplied by 100 without rounding, so 0.25 shows as 25%.
				builder.AppendLine($"Fraction: {planet.DamageManager.RemainingTileFraction * 100f}%");

				planetInfoText.text = builder.ToString();
			}
		}
	}
}
