// Stand-in for UnityEngine.Material (Unity engine): holds its colour; nothing is drawn.
namespace UnityEngine
{
    public class Material : Object
    {
        [field: SerializeField] public Color color { get; set; } = Color.white;

        public Material() { }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
        }
    }
}
