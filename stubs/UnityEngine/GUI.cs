// Stand-in for the engine's immediate-mode GUI and UnityEngine.UI: nothing is drawn and no button is ever clicked.
namespace UnityEngine
{
	public class GUIContent
	{
		public GUIContent() { text = ""; }
		public GUIContent(string text) { this.text = text; }
		public string text { get; set; }
		public string tooltip { get; set; }
	}

	public class GUIStyle
	{
		public int fontSize { get; set; }
		public bool wordWrap { get; set; }
	}

	public class GUI
	{
		public delegate void WindowFunction(int id);

		public static Color color { get; set; } = Color.white;
		public static bool enabled { get; set; } = true;
		public static int depth { get; set; }

		// The window's contents are laid out (its function runs) as the engine would for a repaint.
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
		{
			if (func != null) func(id);
			return clientRect;
		}

		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
		{
			return Window(id, clientRect, func, text);
		}

		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static void Box(Rect position, string text) { }
		public static bool Button(Rect position, string text) { return false; }
		public static bool Button(Rect position, string text, GUIStyle style) { return false; }
		public static string TextField(Rect position, string text) { return text; }
	}
}

namespace UnityEngine.UI
{
	// Layout rebuilds of the engine's UI system: there is no layout to rebuild here.
	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(Transform layoutRoot) { }
		public static void MarkLayoutForRebuild(Transform rect) { }
	}
}
