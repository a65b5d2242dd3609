// Stand-in for UnityEngine.Time (Unity engine): the frame clock driven by EngineLoop.
namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime => EngineLoop.DeltaTime;
        public static float time => EngineLoop.time;
        public static int frameCount => EngineLoop.frameCount;
    }
}
