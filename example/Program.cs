// The start: plays Unity's part. It builds each level's objects, loads "Intro", then runs frames
// and reads typed commands from standard input, one a line (see README).
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		Levels.Register(args.Contains("--lite"));
		Engine.LoadLevel("Intro");
		string line;
		// Reads one command per line until input ends, then quits anyway so OnApplicationQuit
		// still reaches every behaviour.
		while ((line = Console.ReadLine()) != null)
			try { if (!Run(line)) return; }
			catch (FormatException) { Engine.Write("Not a number: " + line); }
		Run("quit");
	}

	// Carries out one typed command; false once the game has quit.
	public static bool Run(string line)
	{
		// Splits into at most two parts, so the argument keeps its inner spaces (field text,
		// object names).
		string[] parts = line.Trim().Split(new[] { ' ' }, 2);
		string rest = parts.Length > 1 ? parts[1] : "";
		switch (parts[0])
		{
			case "": break;
			case "frames": for (int i = int.Parse(rest); i > 0; i--) Engine.Frame(); break;
			case "seconds": Engine.Run(float.Parse(rest, CultureInfo.InvariantCulture)); break;
			case "screen": Screen(); break;
			case "click": GUI.Click = rest; Engine.Frame(); Engine.Frame(); break;
			case "field":
				string[] f = rest.Split(new[] { ' ' }, 2);
				// The first word is the field index and the rest is its text; with no text the
				// field is cleared.
				GUI.Fields[int.Parse(f[0])] = f.Length > 1 ? f[1] : "";
				Engine.Frame();
				break;
			case "key": Input.Press(rest); Engine.Frame(); Engine.Frame(); break;
			case "hold":
				// Splits at the last space, so axis names may contain spaces. For example, "hold
				// Mouse X 0.5" gives axis "Mouse X" and value 0.5.
				int at = rest.LastIndexOf(' ');
				if (at < 0) { Engine.Write("Usage: hold AXIS VALUE"); break; }
				Input.SetAxis(rest.Substring(0, at), float.Parse(rest.Substring(at + 1), CultureInfo.InvariantCulture));
				break;
			case "mouse": Mouse(rest); break;
			case "where": Where(rest); break;
			case "quit":
				foreach (MonoBehaviour m in UnityEngine.Object.FindObjectsOfType(typeof(MonoBehaviour))) Engine.Call(m, "OnApplicationQuit");
				Engine.Write("Bye");
				return false;
			default: Engine.Write("Unknown command: " + parts[0]); break;
		}
		return true;
	}

	static void Screen()
	{
		Engine.Write("--- " + Application.loadedLevelName + " ---");
		foreach (string l in GUI.LastPass) Engine.Write(l);
		foreach (GUIText t in UnityEngine.Object.FindObjectsOfType(typeof(GUIText)))
			if (t.enabled && t.text != "") Engine.Write("GUIText " + t.gameObject.name + " \"" + t.text.Replace("\n", "\\n") + "\"");
	}

	static void Mouse(string name)
	{
		GameObject g = GameObject.Find(name);
		if (!g) { Engine.Write("No object " + name); return; }
		Input.Press("mouse 0");
		// Press messages, one frame, then release messages. DontRequireReceiver lets objects
		// without these handlers pass silently.
		foreach (string m in new[] { "OnMouseEnter", "OnMouseOver", "OnMouseDown" }) g.SendMessage(m, SendMessageOptions.DontRequireReceiver);
		Engine.Frame();
		foreach (string m in new[] { "OnMouseUp", "OnMouseUpAsButton", "OnMouseExit" }) g.SendMessage(m, SendMessageOptions.DontRequireReceiver);
		Engine.Frame();
	}

	static void Where(string name)
	{
		GameObject g = GameObject.Find(name);
		if (!g) { Engine.Write(name + " is not there"); return; }
		Rigidbody r = g.rigidbody;
		Light light = g.GetComponent<Light>();
		Engine.Write(string.Format(CultureInfo.InvariantCulture, "{0} at {1} speed {2:F1} {3}{4}", name, g.transform.position, r ? r.velocity.magnitude : 0,
			g.active ? "active" : "inactive", light ? (light.enabled ? " light on" : " light off") : ""));
	}
}
