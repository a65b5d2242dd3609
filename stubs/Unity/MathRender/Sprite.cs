// Stand-in for UnityEngine.Sprite (Unity engine): an image reference; held only, nothing is drawn.
namespace UnityEngine
{
    public class Sprite : Object { }
}
