// Stand-in for the game engine (Unity), written for this project: gizmos are recorded, not drawn
// (Host.drawGizmos fills Gizmos.drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Gizmos
    {
        public class Shape
        {
            public bool wire;
            public Vector3 center;
            public Vector3 size;
            public Color color;
        }

        public static readonly List<Shape> drawn = new List<Shape>();
        public static Color color { get; set; } = Color.white;

        public static void DrawCube(Vector3 center, Vector3 size) =>
            drawn.Add(new Shape { wire = false, center = center, size = size, color = color });

        public static void DrawWireCube(Vector3 center, Vector3 size) =>
            drawn.Add(new Shape { wire = true, center = center, size = size, color = color });
    }
}
