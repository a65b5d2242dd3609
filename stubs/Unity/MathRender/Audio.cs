// Stand-in for UnityEngine.Audio.AudioResource (Unity engine): a playable audio asset reference; nothing is played.
namespace UnityEngine.Audio
{
    public class AudioResource : Object { }
}
