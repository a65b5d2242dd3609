// Stand-in for UnityEngine.UI.Selectable and Button (Unity UI package): interactable flag and onClick listeners; nothing is drawn.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        [field: SerializeField] public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        // Device stand-in: a user's click; like Unity's pointer click it does nothing unless active, enabled and interactable.
        public void Click()
        {
            if (isActiveAndEnabled && interactable) onClick.Invoke();
        }
    }
}
