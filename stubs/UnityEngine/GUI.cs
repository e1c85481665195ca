// Stand-in of the Unity engine (not Unity's code): the immediate-mode GUI. Nothing is drawn; each
// frame's textures, labels and boxes are recorded in GUI.drawn for the host to read.
using System.Collections.Generic;

namespace UnityEngine {
    public enum TextAnchor { MiddleCenter = 4 }

    public class GUIStyleState {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = Color.black;
    }

    public class GUIStyle {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public Font font { get; set; }
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
    }

    public static class GUI {
        public struct Drawn {
            public Rect rect;
            public Texture texture;
            public string text;
            public Color color;
            public int depth;
        }
        /// <summary>What OnGUI drew this frame, in order.</summary>
        public static readonly List<Drawn> drawn = new List<Drawn>();
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static int depth { get; set; }

        static void Record(Rect r, Texture t, string s) => drawn.Add(new Drawn { rect = r, texture = t, text = s, color = color, depth = depth });
        public static void DrawTexture(Rect position, Texture image) => Record(position, image, null);
        public static void Label(Rect position, string text, GUIStyle style) => Record(position, style.normal.background, text);
        public static void Box(Rect position, string text) => Record(position, null, text);
    }
}
