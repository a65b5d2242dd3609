// Stand-in for ZenleVia.UnityUtils.Runtime.AudioManager (maker's Unity utilities): scene audio singleton; plays nothing (no audio device).
using UnityEngine;
using UnityEngine.Audio;

namespace ZenleVia.UnityUtils.Runtime
{
    public class AudioManager : MonoBehaviour
    {
        public enum AudioType { SFX }

        private static AudioManager instance;

        /// <summary>The scene's AudioManager; one is created when the scene has none.</summary>
        public static AudioManager Instance
        {
            get
            {
                if (instance == null) instance = FindFirstObjectByType<AudioManager>();
                if (instance == null) instance = new GameObject(nameof(AudioManager)).AddComponent<AudioManager>();
                return instance;
            }
        }

        private void Awake()
        {
            if (instance == null) instance = this;
        }

        public void PlayAudioAtPoint(AudioResource resource, Vector3 position, AudioType type)
        {
        }
    }
}
