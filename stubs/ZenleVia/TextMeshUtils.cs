// Stand-in for ZenleVia.TextMeshUtils (maker's Unity utilities): world-space TextMeshPro labels.
using TMPro;
using UnityEngine;

// In the root namespace: IOStructure and ProductionStructure call it with no using for it.
namespace ZenleVia
{
    public static class TextMeshUtils
    {
        /// <summary>Creates a TextMeshPro label on a new child object of parent at localPosition.</summary>
        public static TextMeshPro CreateWorldText(string text, Transform parent, Vector3 localPosition, float fontSize, Color color,
            TextAlignmentOptions anchor = TextAlignmentOptions.Center, int sortingOrder = 0, string name = "WorldText")
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            TextMeshPro tmp = go.AddComponent<TextMeshPro>();
            tmp.text = text;
            tmp.fontSize = fontSize;
            tmp.color = color;
            tmp.alignment = anchor;
            tmp.sortingOrder = sortingOrder;
            return tmp;
        }

        /// <summary>Turns the text so it reads facing the main camera.</summary>
        public static void LookAtCamera(Component text)
        {
            Camera cam = Camera.main;
            if (text == null || cam == null) return;
            Vector3 away = text.transform.position - cam.transform.position;
            if (away != Vector3.zero) text.transform.rotation = Quaternion.LookRotation(away, cam.transform.up);
        }
    }
}
