/*
 * Shows a radial progress bar at the mouse cursor while a timed hold runs, driven by the static
 * hold events. A request resets the bar and starts filling it over the hold time, while a cancel
 * or a completion drains it to empty and hides it. The two coroutine handles are shared state, and
 * both entry points stop both handles before starting their own, so the newest event always takes
 * over.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace ZenleVia.PlanetFactory
{
    [RequireComponent(typeof(CanvasGroup))]
    public class ActionBar : MonoBehaviour
    {
        [SerializeField] private Image actionImage;
        /// <summary>
        /// Found in Awake as the first child of actionImage, so that child must carry an Image.
        /// </summary>
        private Image iconImage;

        private Coroutine holdCoroutine;
        private Coroutine hideCoroutine;

        private CanvasGroup canvasGroup;

        private Vector2 MouseScreenPos => Mouse.current.position.ReadValue();

        private void Awake()
        {
            canvasGroup = GetComponent<CanvasGroup>();
            // With raycast blocking off, the bar does not catch clicks meant for whatever lies
            // beneath it.
            canvasGroup.blocksRaycasts = false;
            canvasGroup.interactable = false;
            canvasGroup.alpha = 0f;

            iconImage = actionImage.transform.GetChild(0).GetComponent<Image>();
        }

        private void OnEnable()
        {
            ActionBarEvents.OnHoldRequested += Show;
            ActionBarEvents.OnHoldCanceled += Hide;
            ActionBarEvents.OnHoldCompleted += Hide;
        }

        /// <summary>
        /// The events are static, so without this they would keep calling into a disabled or
        /// destroyed bar.
        /// </summary>
        private void OnDisable()
        {
            ActionBarEvents.OnHoldRequested -= Show;
            ActionBarEvents.OnHoldCanceled -= Hide;
            ActionBarEvents.OnHoldCompleted -= Hide;
        }

        private void Show(ActionBarEvents.HoldRequest holdRequest)
        {
            if (holdCoroutine != null)
            {
                StopCoroutine(holdCoroutine);
                holdCoroutine = null;
            }

            if (hideCoroutine != null)
            {
                StopCoroutine(hideCoroutine);
                hideCoroutine = null;
            }

            transform.position = MouseScreenPos;
            actionImage.fillAmount = 0f;

            // The alpha of the request colour sets the opacity of the whole group, while the fill
            // is drawn fully opaque in the request's RGB.
            canvasGroup.alpha = holdRequest.Color.a;
            Color holdRequestColor = holdRequest.Color;
            holdRequestColor.a = 1f;
            actionImage.color = holdRequestColor;
            iconImage.sprite = holdRequest.Icon;

            holdCoroutine = StartCoroutine(HoldCoroutine(holdRequest.HoldTime));
        }

        private void Hide()
        {
            if (holdCoroutine != null)
            {
                StopCoroutine(holdCoroutine);
                holdCoroutine = null;
            }

            if (hideCoroutine != null)
            {
                StopCoroutine(hideCoroutine);
                hideCoroutine = null;
            }

            hideCoroutine = StartCoroutine(HideCoroutine());
        }

        private System.Collections.IEnumerator HoldCoroutine(float holdTime)
        {
            float elapsed = 0f;

            // If the hold time is zero or less, the loop never runs and the fill stays at 0. For a
            // 2-second hold, the fill reads 0.5 after one second. At the end the bar stays full
            // until a cancel or completion calls Hide.
            while (elapsed < holdTime)
            {
                elapsed += Time.deltaTime;
                actionImage.fillAmount = Mathf.Clamp01(elapsed / holdTime);
                yield return null;
            }
        }

        private System.Collections.IEnumerator HideCoroutine()
        {
            float elapsed = 0f;
            const float duration = 0.1f;
            float startFill = actionImage.fillAmount;

            // Drains from whatever fill was showing: starting at 0.6, the fill reads 0.3 after
            // 0.05 s, and the assignments after the loop snap it to exactly 0 and hide the group.
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                actionImage.fillAmount = Mathf.Lerp(startFill, 0f, elapsed / duration);
                yield return null;
            }

            actionImage.fillAmount = 0f;
            canvasGroup.alpha = 0f;
        }
    }
}
