// Stand-in for the game engine (Unity), written for this project: keys and scroll wheel set by Host.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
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
