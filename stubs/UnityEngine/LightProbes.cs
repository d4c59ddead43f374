// Stand-in for the game engine (Unity), written for this project: there is no lighting, so this does nothing.
namespace UnityEngine
{
    public sealed class LightProbes : Object
    {
        public static void TetrahedralizeAsync() { }
    }
}
