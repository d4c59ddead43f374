// Stand-in for the game engine (Unity), written for this project: keys and scroll wheel set by Host.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Backspace = 8, Return = 13, Space = 32,
        A = 97, D = 100, S = 115, W = 119,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
    }

    public static class Input
    {
        // Set by Host for the next frame; down/keys hold this frame's state.
        internal static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>(), held = new HashSet<KeyCode>(),
            heldNew = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), keys = new HashSet<KeyCode>();
        internal static float pendingScroll;

        public static bool GetKey(KeyCode k) => keys.Contains(k);
        public static bool GetKeyDown(KeyCode k) => down.Contains(k);
        public static bool anyKeyDown => down.Count > 0;
        public static Vector2 mouseScrollDelta { get; private set; }
        /// <summary>
        /// Always zero in this stub, unlike Unity, which gives the current mouse position in
        /// pixels.
        /// </summary>
        public static Vector3 mousePosition => Vector3.zero;

        internal static void beginFrame()
        {
            down.Clear();
            down.UnionWith(pressed);
            down.UnionWith(heldNew);
            keys.Clear();
            keys.UnionWith(down);
            keys.UnionWith(held);
            pressed.Clear();
            heldNew.Clear();
            mouseScrollDelta = new Vector2(0, pendingScroll);
            pendingScroll = 0;
        }

        internal static void clear()
        {
            pressed.Clear();
            held.Clear();
            heldNew.Clear();
            pendingScroll = 0;
            beginFrame();
        }
    }
}
