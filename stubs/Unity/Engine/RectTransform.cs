// Stand-in for UnityEngine.RectTransform (Unity engine): a Transform with UI layout values (kept, not laid out).
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        internal RectTransform() { }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
    }
}
