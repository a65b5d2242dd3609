// Stand-in for UnityEngine.ParticleSystem (Unity engine): play state and duration only; no particles are simulated.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        [SerializeField] private float duration = 5f;
        [SerializeField] private bool loop;
        private bool playing;
        private float playStart;

        // Playing from Play() until Stop(), or until the duration ran out when not looping.
        public bool isPlaying => playing && (loop || Time.time - playStart < duration);

        public void Play() { playing = true; playStart = Time.time; }
        public void Stop() => playing = false;
    }
}
