// Stand-in for the game engine (Unity UI): an image that keeps its colour, written for this project.
namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Color color = Color.white;
    }
}
