// Stand-in for UnityEngine.Renderer, MeshRenderer and MeshFilter (Unity engine): material and mesh holders; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private readonly HashSet<Material> ownInstances = new();

        [field: SerializeField] public bool enabled { get; set; } = true;
        /// <summary>
        /// This stub hands out the stored array itself, so writing an element changes the renderer
        /// at once, while Unity returns a copy that must be assigned back.
        /// </summary>
        [field: SerializeField] public Material[] sharedMaterials { get; set; } = new Material[0];

        public Material sharedMaterial
        {
            get => sharedMaterials != null && sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
            set
            {
                if (sharedMaterials == null || sharedMaterials.Length == 0) sharedMaterials = new Material[1];
                sharedMaterials[0] = value;
            }
        }

        // This renderer's own copy of the first material, made on first use (as Unity does).
        public Material material
        {
            get
            {
                if (sharedMaterial == null) sharedMaterial = new Material { name = "Default-Material" };
                sharedMaterial = Own(sharedMaterial);
                return sharedMaterial;
            }
            set => sharedMaterial = Own(value);
        }

        public Material[] materials
        {
            get
            {
                var result = new Material[sharedMaterials?.Length ?? 0];
                for (int i = 0; i < result.Length; i++) result[i] = sharedMaterials[i] = Own(sharedMaterials[i]);
                return result;
            }
            set
            {
                var list = new Material[value?.Length ?? 0];
                for (int i = 0; i < list.Length; i++) list[i] = Own(value[i]);
                sharedMaterials = list;
            }
        }

        private Material Own(Material m)
        {
            if (m == null || ownInstances.Contains(m)) return m;
            var copy = new Material(m) { name = m.name + " (Instance)" };
            ownInstances.Add(copy);
            return copy;
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        private Mesh ownMesh;

        [field: SerializeField] public Mesh sharedMesh { get; set; }

        // This filter's own mesh: a copy of the shared one, made on first use, or the mesh assigned here.
        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null || sharedMesh != ownMesh)
                    sharedMesh = ownMesh = sharedMesh == null ? new Mesh() : sharedMesh.Duplicate();
                return sharedMesh;
            }
            set => sharedMesh = ownMesh = value;
        }
    }
}
