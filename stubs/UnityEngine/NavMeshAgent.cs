// Stand-in for the game engine (Unity), written for this project: a navigation agent that is never on a
// NavMesh; Warp moves its transform.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public bool isOnNavMesh => false;
        public bool isStopped { get; set; }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            return true;
        }
    }
}
