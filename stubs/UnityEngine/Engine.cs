// Stand-in for the Unity player loop: the host (the example, or a test) registers level builders,
// loads a level and runs frames; this file sends the messages, steps coroutines, time and input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		public static TextWriter Out = Console.Out;
		public const float Step = 0.02f;
		public static readonly Dictionary<string, Action> Levels = new Dictionary<string, Action>();
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Object> pendingDestroy = new List<Object>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		static List<MonoBehaviour> pendingAwake = new List<MonoBehaviour>();
		static int building;
		static string pendingLevel;
		public static int FrameCount;
		public static float time, levelLoadTime;

		// Takes an object out of the scene, as a prefab that Instantiate copies into it.
		internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		public static T Prefab<T>(T o) where T : Object
		{
			GameObject g = o as GameObject ?? (o as Component).gameObject;
			prefabs[g.name] = g;
			foreach (Transform t in g.GetComponentsInChildren<Transform>()) { t.gameObject.prefab = true; objects.Remove(t.gameObject); }
			return o;
		}

		public static void Write(string line) { lock (Out) Out.WriteLine(line); }

		// Forgets every object and static engine state: a test starts from a new player.
		public static void Reset()
		{
			foreach (GameObject g in objects) g.destroyed = true;
			objects.Clear(); pendingDestroy.Clear(); coroutines.Clear(); pendingAwake.Clear();
			pendingLevel = null; time = levelLoadTime = 0; FrameCount = 0;
			Application.loadedLevelName = "";
			Input.Reset(); GUI.Reset(); PlayerPrefs.Reload();
			Physics.Reset(); Network.Reset();
		}

		public static void LoadLevel(string name)
		{
			foreach (GameObject g in objects.ToArray())
				if (g && !g.transform.root.gameObject.keep) DestroyNow(g);
			objects.RemoveAll(g => !g);
			coroutines.RemoveAll(c => !c.owner);
			Application.loadedLevelName = name;
			Network.LevelLoaded();
			levelLoadTime = time;
			Write("Level " + name);
			if (!Levels.TryGetValue(name, out Action build)) { Write("Level '" + name + "' could not be loaded"); return; }
			building++;
			try { build(); } finally { building--; }
			AwakePending();
		}

		internal static void Added(Component c)
		{
			if (c is NetworkView view) Network.Added(view);
			if (c is MonoBehaviour m)
			{
				pendingAwake.Add(m);
				if (building == 0 && !cloning) AwakePending();
			}
		}
		static bool cloning;

		static void AwakePending()
		{
			while (pendingAwake.Count > 0)
			{
				MonoBehaviour m = pendingAwake[0];
				pendingAwake.RemoveAt(0);
				if (!m || m.awoken || m.gameObject.prefab) continue;
				m.awoken = true;
				Call(m, "Awake");
				Call(m, "Main");
				if (m.enabled && m.gameObject.active) Call(m, "OnEnable");
			}
		}

		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		internal static MethodInfo Find(Type t, string name)
		{
			if (methods.TryGetValue((t, name), out MethodInfo mi)) return mi;
			for (Type b = t; b != null && mi == null && b != typeof(MonoBehaviour); b = b.BaseType)
				foreach (MethodInfo m in b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length <= 1) { mi = m; break; }
			return methods[(t, name)] = mi;
		}

		// Sends a message by name, as Unity does; an exception is logged and the frame goes on.
		public static object Call(MonoBehaviour m, string name, object arg = null)
		{
			MethodInfo mi = Find(m.GetType(), name);
			if (mi == null) return null;
			try
			{
				object r = mi.Invoke(m, mi.GetParameters().Length == 1 ? new[] { arg } : null);
				if (r is IEnumerator e) StartCoroutine(m, e);
				return r;
			}
			catch (TargetInvocationException ex) { Write(ex.InnerException.ToString()); }
			return null;
		}

		public static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var c = new Coroutine { owner = owner, frame = FrameCount };
			c.stack.Push(routine);
			coroutines.Add(c);
			Advance(c);
			return c;
		}

		static void Advance(Coroutine c)
		{
			while (!c.done)
			{
				IEnumerator top = c.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception ex) { Write(ex.ToString()); c.done = true; return; }
				if (!moved)
				{
					c.stack.Pop();
					if (c.stack.Count == 0) c.done = true;
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
				c.frame = FrameCount;
				// The wait counts this engine's time, which grows by Step each frame and ignores
				// Time.timeScale, whereas Unity's WaitForSeconds waits in scaled time.
				if (y is WaitForSeconds w) { float until = time + w.seconds; c.ready = () => time >= until - 1e-4f; }
				else if (y is Coroutine other) c.ready = () => other.done;
				else if (y is WWW www) c.ready = () => www.Wait();
				else c.ready = () => true;
				return;
			}
		}

		static IEnumerable<MonoBehaviour> Live()
		{
			foreach (GameObject g in objects.ToArray())
			{
				if (!g || !g.active) continue;
				foreach (Component c in g.components.ToArray())
					if (c is MonoBehaviour m && m && m.enabled && m.awoken) yield return m;
			}
		}

		public static void Frame()
		{
			AwakePending();
			Input.BeginFrame();
			foreach (MonoBehaviour m in Live()) if (!m.started) { m.started = true; Call(m, "Start"); }
			// FixedUpdate runs exactly once per frame here, followed by one physics step of Step
			// seconds; Unity runs it zero or more times per frame to keep a fixed rate against
			// real time.
			foreach (MonoBehaviour m in Live()) Call(m, "FixedUpdate");
			Physics.Simulate(Step);
			foreach (MonoBehaviour m in Live()) Call(m, "Update");
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (!c.owner || !c.owner.gameObject.active) { c.done = true; continue; }
				if (!c.done && c.frame < FrameCount && c.ready()) Advance(c);
			}
			coroutines.RemoveAll(c => c.done);
			foreach (MonoBehaviour m in Live()) Call(m, "LateUpdate");
			GUI.BeginPass();
			foreach (MonoBehaviour m in Live()) if (Find(m.GetType(), "OnGUI") != null) { GUI.ResetState(); Call(m, "OnGUI"); }
			GUI.EndPass();
			foreach (Object o in pendingDestroy.ToArray()) DestroyNow(o);
			pendingDestroy.Clear();
			objects.RemoveAll(g => !g);
			Network.Poll();
			FrameCount++;
			time += Step;
			if (pendingLevel != null) { string l = pendingLevel; pendingLevel = null; LoadLevel(l); }
		}

		public static void Run(float seconds) { for (int i = 0, n = (int)Math.Round(seconds / Step); i < n; i++) Frame(); }
		internal static void RequestLevel(string name) => pendingLevel = name;

		public static void DestroyNow(Object o)
		{
			if (!o) return;
			if (o is GameObject g)
			{
				foreach (Transform ch in g.transform.children.ToArray()) DestroyNow(ch.gameObject);
				foreach (Component c in g.components.ToArray()) { if (c is MonoBehaviour m && m.awoken) Call(m, "OnDisable"); c.destroyed = true; }
				g.transform.parent?.children.Remove(g.transform);
				g.destroyed = true;
			}
			else if (o is Component c)
			{
				if (c is MonoBehaviour m && m.awoken) Call(m, "OnDisable");
				c.gameObject?.components.Remove(c);
				c.destroyed = true;
			}
			else o.destroyed = true;
		}

		// Instantiate: a deep copy of the object and its children; references inside the copied
		// hierarchy are pointed at the copies, as Unity does.
		internal static Object Clone(Object original, Vector3? pos, Quaternion? rot)
		{
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null) return original.CloneShallow();
			var map = new Dictionary<Object, Object>();
			cloning = true;
			GameObject copy;
			try { copy = CopyTree(src, null, map); }
			finally { cloning = false; }
			foreach (Object o in map.Values) if (o is Component c) Remap(c, map);
			copy.name = src.name + "(Clone)";
			if (pos.HasValue) copy.transform.position = pos.Value;
			if (rot.HasValue) copy.transform.rotation = rot.Value;
			AwakePending();
			return original is Component ? map[original] : copy;
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			var g = new GameObject(true) { name = src.name, prefab = false, active = src.active, layer = src.layer, tag = src.tag };
			map[src] = g;
			foreach (Component c in src.components)
			{
				var cc = (Component)c.CloneShallow();
				cc.go = g;
				g.components.Add(cc);
				map[c] = cc;
				if (cc is Transform t) { g.SetTransform(t); t.children = new List<Transform>(); t.SetParentLocal(parent); }
				if (cc is Behaviour b) { b.awoken = b.started = false; }
				if (cc is NetworkView nv) nv.id = null;
				Added(cc);
			}
			foreach (Transform ch in src.transform.children) CopyTree(ch.gameObject, g.transform, map);
			return g;
		}

		static void Remap(Component c, Dictionary<Object, Object> map)
		{
			for (Type t = c.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object v = f.GetValue(c);
					if (v is Object o && map.TryGetValue(o, out Object n)) f.SetValue(c, n);
					else if (v is Object[] arr && f.FieldType.IsArray && t.Assembly != typeof(Engine).Assembly)
					{
						var a2 = (Object[])arr.Clone();
						for (int i = 0; i < a2.Length; i++) if (a2[i] != null && map.TryGetValue(a2[i], out Object m)) a2[i] = m;
						f.SetValue(c, a2);
					}
				}
		}
	}

	public static class Time
	{
		public static float time => Engine.time;
		/// <summary>
		/// deltaTime is always Step (0.02), and timeScale is only stored, so it slows nothing; in
		/// Unity, deltaTime follows the real frame time and both it and time are scaled by
		/// timeScale.
		/// </summary>
		public static float deltaTime => Engine.Step;
		public static float fixedDeltaTime => Engine.Step;
		public static float timeScale { get; set; } = 1;
		public static float timeSinceLevelLoad => Engine.time - Engine.levelLoadTime;
	}

	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, OSXWebPlayer, OSXDashboardPlayer, WindowsWebPlayer, LinuxPlayer }

	public static class Application
	{
		public static string loadedLevelName { get; internal set; } = "";
		/// <summary>
		/// Always LinuxPlayer, whatever system runs it, where Unity reports the real platform.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
		/// <summary>
		/// Gives the preferences folder, not the game's data folder that Unity returns.
		/// </summary>
		public static string dataPath => PlayerPrefs.Folder;
		public static void LoadLevel(string name) => Engine.RequestLevel(name);
		/// <summary>
		/// Only writes the URL as a line; Unity opens it.
		/// </summary>
		public static void OpenURL(string url) => Engine.Write("OpenURL " + url);
	}

	public static class Screen
	{
		/// <summary>
		/// The screen size is fixed at 1280 by 800, where Unity reports the real window size.
		/// </summary>
		public static int width => 1280;
		public static int height => 800;
	}

	public static class Resources
	{
		/// <summary>
		/// An empty body: nothing is unloaded, unlike in Unity.
		/// </summary>
		public static void UnloadUnusedAssets() { }
	}

	// Kept in one file in the folder that ISLANDRACER_PREFS names (default ~/.islandracer).
	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;
		public static string Folder
		{
			get
			{
				string d = Environment.GetEnvironmentVariable("ISLANDRACER_PREFS");
				if (string.IsNullOrEmpty(d)) d = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".islandracer");
				Directory.CreateDirectory(d);
				return d;
			}
		}
		static string FilePath => Path.Combine(Folder, "prefs.txt");
		internal static void Reload() => values = null;
		static Dictionary<string, string> Values
		{
			get
			{
				if (values != null) return values;
				values = new Dictionary<string, string>();
				if (File.Exists(FilePath))
					foreach (string line in File.ReadAllLines(FilePath))
					{
						int i = line.IndexOf('=');
						if (i > 0) values[Uri.UnescapeDataString(line.Substring(0, i))] = Uri.UnescapeDataString(line.Substring(i + 1));
					}
				return values;
			}
		}
		/// <summary>
		/// Each Set rewrites the whole file at once, so values persist without a Save call; Unity
		/// keeps changes in memory until PlayerPrefs.Save or quitting.
		/// </summary>
		static void Set(string key, string value)
		{
			Values[key] = value;
			var lines = new List<string>();
			foreach (var kv in values) lines.Add(Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value));
			File.WriteAllLines(FilePath, lines);
		}
		public static int GetInt(string key, int def) => Values.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : def;
		public static int GetInt(string key) => GetInt(key, 0);
		public static void SetInt(string key, int value) => Set(key, value.ToString());
		public static float GetFloat(string key, float def) => Values.TryGetValue(key, out string v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f) ? f : def;
		public static void SetFloat(string key, float value) => Set(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
		public static string GetString(string key, string def) => Values.TryGetValue(key, out string v) ? v : def;
		public static void SetString(string key, string value) => Set(key, value ?? "");
	}

	// Set by the host from typed input; *Down and *Up hold for one frame.
	public static class Input
	{
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static readonly HashSet<string> held = new HashSet<string>(), down = new HashSet<string>(), up = new HashSet<string>(), queue = new HashSet<string>(), release = new HashSet<string>(), hold = new HashSet<string>();
		public static Vector3 mousePosition { get; set; }
		internal static void Reset() { axes.Clear(); held.Clear(); down.Clear(); up.Clear(); queue.Clear(); release.Clear(); hold.Clear(); }
		// A button and its axis are one input: a non-zero axis holds the button of that name, zero releases it.
		public static void SetAxis(string name, float value)
		{
			axes[name] = value;
			if (value != 0) hold.Add(name);
			else { hold.Remove(name); if (held.Contains(name)) release.Add(name); }
		}
		public static void Press(string name) => queue.Add(name);
		internal static void BeginFrame()
		{
			down.Clear(); up.Clear();
			foreach (string k in release) { held.Remove(k); up.Add(k); }
			release.Clear();
			foreach (string k in queue) { held.Add(k); down.Add(k); release.Add(k); }
			queue.Clear();
			foreach (string k in hold) if (held.Add(k)) down.Add(k);
			hold.Clear();
		}
		public static float GetAxis(string name) => axes.TryGetValue(name, out float v) ? v : 0;
		public static bool GetKey(string name) => held.Contains(name);
		public static bool GetKeyDown(string name) => down.Contains(name);
		public static bool GetButtonDown(string name) => down.Contains(name);
		public static bool GetButtonUp(string name) => up.Contains(name);
		public static bool GetMouseButton(int b) => held.Contains("mouse " + b);
		public static bool GetMouseButtonUp(int b) => up.Contains("mouse " + b);
	}
}
