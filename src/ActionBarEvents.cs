/*
 * Exposes static events for a hold action: callers request, cancel or complete a hold, and any
 * subscribed handlers receive the request details.
 */
using System;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public static class ActionBarEvents
    {
        public static event Action<HoldRequest> OnHoldRequested;
        public static event Action OnHoldCanceled;
        public static event Action OnHoldCompleted;

        public record HoldRequest(float HoldTime, Sprite Icon, Color Color);

        public static void RequestHold(float holdTime, Sprite icon = null, Color? color = null)
        {
            // A missing color becomes white, so handlers always get a concrete color; with no
            // subscribers the call does nothing.
            OnHoldRequested?.Invoke(new(holdTime, icon, color ?? Color.white));
        }

        public static void CancelHold()
        {
            OnHoldCanceled?.Invoke();
        }

        public static void CompleteHold()
        {
            OnHoldCompleted?.Invoke();
        }
    }
}
