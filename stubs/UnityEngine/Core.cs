// Stand-in for Unity's object model (UnityEngine): objects, components, transforms, behaviours,
// messages by name and coroutines. Plain, but it runs the game's scripts for real; Engine.cs drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum HideFlags { None, HideAndDontSave }
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Object
	{
		internal bool destroyed;
		static int nextId;
		int id = ++nextId;
		public int GetInstanceID() => id;
		public virtual string name { get; set; } = "";
		public HideFlags hideFlags { get; set; }

		public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
		public override string ToString() => name + " (" + GetType().Name + ")";

		public static Object Instantiate(Object original) => Engine.Clone(original, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Engine.Clone(original, position, rotation);
		public static void Destroy(Object o) { if (o) Engine.pendingDestroy.Add(o); }
		public static void DestroyImmediate(Object o) { if (o) Engine.DestroyNow(o); }
		public static void DontDestroyOnLoad(Object o)
		{
			GameObject g = o as GameObject ?? (o as Component)?.gameObject;
			if (g) g.transform.root.gameObject.keep = true;
		}
		public static Object[] FindObjectsOfType(Type t)
		{
			var found = new List<Object>();
			foreach (GameObject g in Engine.objects.ToArray())
			{
				if (!g || !g.active) continue;
				if (t.IsInstanceOfType(g)) found.Add(g);
				foreach (Component c in g.components) if (t.IsInstanceOfType(c)) found.Add(c);
			}
			var typed = (Object[])System.Array.CreateInstance(t, found.Count);
			found.CopyTo(typed);
			return typed;
		}
		public static Object FindObjectOfType(Type t) { Object[] a = FindObjectsOfType(t); return a.Length > 0 ? a[0] : null; }
		internal Object CloneShallow() { var o = (Object)MemberwiseClone(); o.id = ++nextId; o.Cloned(); return o; }
		// A copy keeps no data that it shares with its original.
		internal virtual void Cloned() { }
	}

	public class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool keep, prefab;
		Transform trans;
		public bool active { get; set; } = true;
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";

		public GameObject(string name, params Type[] types)
		{
			this.name = name;
			trans = new Transform();
			trans.go = this;
			components.Add(trans);
			Engine.objects.Add(this);
			foreach (Type t in types) AddComponent(t);
		}
		internal GameObject(bool noTransform) { Engine.objects.Add(this); }
		internal void SetTransform(Transform t) { trans = t; }

		public Transform transform => trans;
		public GameObject gameObject => this;
		public Renderer renderer => GetComponent<Renderer>();
		public AudioSource audio => GetComponent<AudioSource>();
		public Camera camera => GetComponent<Camera>();
		public Rigidbody rigidbody => GetComponent<Rigidbody>();
		public Collider collider => GetComponent<Collider>();
		public NetworkView networkView => GetComponent<NetworkView>();
		public GUIText guiText => GetComponent<GUIText>();

		public void SetActiveRecursively(bool state)
		{
			active = state;
			foreach (Transform c in transform.children.ToArray()) c.gameObject.SetActiveRecursively(state);
		}

		public Component AddComponent(Type t)
		{
			foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.type) == null) AddComponent(r.type);
			var c = (Component)Activator.CreateInstance(t);
			c.go = this;
			components.Add(c);
			Engine.Added(c);
			return c;
		}
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component GetComponent(Type t)
		{
			foreach (Component c in components) if (t.IsInstanceOfType(c)) return c;
			return null;
		}
		public Component GetComponent(string type)
		{
			foreach (Component c in components)
				for (Type t = c.GetType(); t != null; t = t.BaseType) if (t.Name == type) return c;
			return null;
		}
		public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));
		public T[] GetComponentsInChildren<T>() where T : Component
		{
			var list = new List<T>();
			foreach (Component c in components) if (c is T tc) list.Add(tc);
			foreach (Transform ch in transform.children) list.AddRange(ch.gameObject.GetComponentsInChildren<T>());
			return list.ToArray();
		}

		public void SendMessage(string method, object value) => SendMessage(method, value, SendMessageOptions.RequireReceiver);
		public void SendMessage(string method, SendMessageOptions options) => SendMessage(method, null, options);
		public void SendMessage(string method, object value, SendMessageOptions options)
		{
			bool any = false;
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour m && Engine.Find(m.GetType(), method) != null) { any = true; Engine.Call(m, method, value); }
			if (!any && options == SendMessageOptions.RequireReceiver)
				Debug.Log("SendMessage " + method + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject g in Engine.objects)
			{
				if (!g || !g.active) continue;
				if (name.Contains("/"))
				{
					string path = name.TrimStart('/');
					string first = path.Split('/')[0];
					if (g.transform.parent == null && g.name == first)
					{
						Transform t = path == first ? g.transform : g.transform.Find(path.Substring(first.Length + 1));
						if (t && t.gameObject.active) return t.gameObject;
					}
				}
				else if (g.name == name) return g;
			}
			return null;
		}
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			var list = new List<GameObject>();
			foreach (GameObject g in Engine.objects) if (g && g.active && g.tag == tag) list.Add(g);
			return list.ToArray();
		}
	}

	public class Component : Object
	{
		internal GameObject go;
		public GameObject gameObject => go;
		public Transform transform => go?.transform;
		public override string name { get => go != null ? go.name : ""; set { if (go != null) go.name = value; } }
		public Renderer renderer => go.renderer;
		public AudioSource audio => go.audio;
		public Rigidbody rigidbody => go.rigidbody;
		public NetworkView networkView => go.networkView;
		public GUIText guiText => go.guiText;
		public Component GetComponent(string type) => go.GetComponent(type);
		public T GetComponent<T>() where T : Component => go.GetComponent<T>();
	}

	public class Transform : Component, IEnumerable
	{
		internal List<Transform> children = new List<Transform>();
		Transform par;
		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent
		{
			get => par;
			set
			{
				Vector3 p = position; Quaternion r = rotation;
				par?.children.Remove(this);
				par = value;
				par?.children.Add(this);
				position = p; rotation = r;
			}
		}
		internal void SetParentLocal(Transform p) { par = p; p?.children.Add(this); }
		public Transform root => par == null ? this : par.root;
		public int childCount => children.Count;
		public Transform GetChild(int i) => children[i];
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, p);
			return par == null ? local : par.TransformPoint(local);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 inParent = par == null ? p : par.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(localRotation) * (inParent - localPosition);
			return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
		}
		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		public Vector3 position
		{
			get => par == null ? localPosition : par.TransformPoint(localPosition);
			set => localPosition = par == null ? value : par.InverseTransformPoint(value);
		}
		public Quaternion rotation
		{
			get => par == null ? localRotation : par.rotation * localRotation;
			set => localRotation = par == null ? value : Quaternion.Inverse(par.rotation) * value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value.x, value.y, value.z); }
		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 up => rotation * Vector3.up;
		public Vector3 lossyScale => par == null ? localScale : Vector3.Scale(par.lossyScale, localScale);

		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				Transform next = null;
				foreach (Transform c in t.children) if (c.gameObject.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}
		public void LookAt(Vector3 target) => rotation = Quaternion.LookRotation(target - position);
	}

	public class Behaviour : Component
	{
		bool on = true;
		public bool enabled
		{
			get => on;
			set { if (on != value) { on = value; if (value && go != null && go.active && this is MonoBehaviour m && awoken) Engine.Call(m, "OnEnable"); else if (!value && this is MonoBehaviour m2) Engine.Call(m2, "OnDisable"); } }
		}
		internal bool awoken, started;
	}

	public class Coroutine
	{
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal MonoBehaviour owner;
		internal Func<bool> ready = () => true;
		internal bool done;
		internal int frame;
	}

	public class YieldInstruction { }
	public class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
		public Coroutine StartCoroutine_Auto(IEnumerator routine) => Engine.StartCoroutine(this, routine);
		public static void print(object message) => Debug.Log(message);
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		public Type type;
		public RequireComponent(Type type) { this.type = type; }
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class RPC : Attribute { }

	public static class Debug
	{
		/// <summary>
		/// Writes only the text, through Engine.Write to Engine.Out, with no log type or stack
		/// trace of the kind Unity's console records.
		/// </summary>
		public static void Log(object message) => Engine.Write(message == null ? "Null" : message.ToString());
	}
}
