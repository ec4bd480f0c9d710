// Stand-in for Unity's immediate-mode GUI (UnityEngine): each OnGUI pass is recorded as lines of
// text (control kind, text, value); buttons, toggles, grids and fields answer the typed input.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter }
	public enum ScaleMode { StretchToFill }

	public class GUIStyle
	{
		public TextAnchor alignment { get; set; }
		public string name = "";
		public GUIStyle(string name) { this.name = name; }
		public static implicit operator GUIStyle(string name) => new GUIStyle(name);
	}

	public class GUISkin : Object
	{
		public GUIStyle label { get; } = new GUIStyle("label");
	}

	public static class GUIUtility
	{
		/// <summary>
		/// RotateAroundPivot does nothing in this stub, while Unity rotates GUI.matrix by the angle
		/// around the pivot.
		/// </summary>
		public static void RotateAroundPivot(float angle, Vector2 pivot) { }
	}

	public static class GUI
	{
		public delegate void WindowFunction(int id);
		static readonly GUISkin defaultSkin = new GUISkin();
		static List<string> lines = new List<string>();
		public static List<string> LastPass = new List<string>();
		public static string Click;
		public static readonly Dictionary<int, string> Fields = new Dictionary<int, string>();
		static int fieldCount;

		public static Matrix4x4 matrix { get; set; }
		public static GUISkin skin { get; set; } = defaultSkin;
		public static bool enabled { get; set; } = true;

		internal static void Reset() { Click = null; Fields.Clear(); LastPass = new List<string>(); lines.Clear(); }
		internal static void ResetState() { enabled = true; skin = defaultSkin; }
		internal static void BeginPass() { lines = new List<string>(); fieldCount = 0; }
		internal static void EndPass()
		{
			LastPass = lines;
			Click = null;
		}

		static string Show(string s) => "\"" + (s ?? "").Replace("\n", "\\n") + "\"";
		static void Add(string kind, string text, string value = null) =>
			lines.Add(kind + " " + Show(text) + (value == null ? "" : " = " + value) + (enabled ? "" : " (disabled)"));
		static bool Pressed(string text)
		{
			if (!enabled || Click == null || Click != (text ?? "")) return false;
			Click = null;
			return true;
		}

		public static void Box(Rect r, Texture t) => Add("Box", t ? t.name : "");
		public static void Box(Rect r, string text) => Add("Box", text);
		public static void Label(Rect r, string text) => Add("Label", text);
		public static void Label(Rect r, string text, GUIStyle style) => Add("Label", text);
		public static void Label(Rect r, Texture t, GUIStyle style) => Add("Image", t ? t.name : "");
		public static bool Button(Rect r, string text) { Add("Button", text); return Pressed(text); }
		public static void SetNextControlName(string name) { }
		static string Field(string kind, string text, bool hide)
		{
			fieldCount++;
			if (enabled && Fields.TryGetValue(fieldCount, out string typed)) { Fields.Remove(fieldCount); text = typed; }
			Add(kind + " " + fieldCount, "", hide ? new string('*', (text ?? "").Length) : Show(text));
			return text;
		}
		public static string TextField(Rect r, string text) => Field("TextField", text, false);
		public static string PasswordField(Rect r, string text, char mask) => Field("PasswordField", text, true);
		public static void DrawTexture(Rect r, Texture t) => Add("Image", t ? t.name : "");
		public static void DrawTexture(Rect r, Texture t, ScaleMode m, bool alpha, float aspect) => Add("Image", t ? t.name : "");
		public static int SelectionGrid(Rect r, int selected, string[] texts, int xCount)
		{
			for (int i = 0; i < texts.Length; i++) if (Pressed(texts[i])) selected = i;
			Add("Grid", string.Join("|", texts), selected.ToString());
			return selected;
		}
		public static bool Toggle(Rect r, bool value, string text)
		{
			if (Pressed(text)) value = !value;
			Add("Toggle", text, value.ToString());
			return value;
		}
		/// <summary>
		/// Returns the scroll position unchanged, while Unity returns it as moved by the user's
		/// input this pass.
		/// </summary>
		public static Vector2 BeginScrollView(Rect pos, Vector2 scroll, Rect view) => scroll;
		public static void EndScrollView() { }
		/// <summary>
		/// Calls the window function at once and returns the rect unchanged, while Unity may return
		/// it moved by dragging.
		/// </summary>
		public static Rect Window(int id, Rect r, WindowFunction func, string title)
		{
			Add("Window", title);
			func(id);
			return r;
		}
		public static void DragWindow() { }
	}

	public class GUIText : Behaviour
	{
		public string text { get; set; } = "";
	}
}
