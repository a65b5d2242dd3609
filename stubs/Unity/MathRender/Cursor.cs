// Stand-in for UnityEngine.Cursor and UnityEngine.CursorLockMode (Unity engine): the pointer's lock state and visibility (held only).
namespace UnityEngine
{
    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }
}
