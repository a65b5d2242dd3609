// Stand-in for ZenleVia.UnityUtils.Runtime.ParticleManager (maker's Unity utilities): scene singleton playing particle effects at a point.
using UnityEngine;

namespace ZenleVia.UnityUtils.Runtime
{
    public class ParticleManager : MonoBehaviour
    {
        [SerializeField] private float effectLifetime = 5f;

        private static ParticleManager instance;

        /// <summary>The scene's ParticleManager; one is created when the scene has none.</summary>
        public static ParticleManager Instance
        {
            get
            {
                if (instance == null) instance = FindFirstObjectByType<ParticleManager>();
                if (instance == null) instance = new GameObject(nameof(ParticleManager)).AddComponent<ParticleManager>();
                return instance;
            }
        }

        private void Awake()
        {
            if (instance == null) instance = this;
        }

        /// <summary>Instantiates the effect's object at the point, plays it and destroys it after the effect lifetime.</summary>
        public ParticleSystem Play(ParticleSystem effect, Vector3 position, Quaternion rotation, Transform parent)
        {
            if (effect == null) return null;
            ParticleSystem instanceFx = Instantiate(effect, position, rotation, parent);
            instanceFx.Play();
            Destroy(instanceFx.gameObject, effectLifetime);
            return instanceFx;
        }
    }
}
