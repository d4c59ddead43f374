// Stand-in for the game engine (Unity), written for this project: a fixed 60 frames per second clock
// that Host advances.
namespace UnityEngine
{
    public static class Time
    {
        internal static int frames;

        public static float deltaTime => 1f / 60f;
        public static float fixedDeltaTime => 0.02f;
        public static float time => (float)(frames / 60.0);
        public static float realtimeSinceStartup => time;
        public static int frameCount => frames;
    }
}
