// The level builders: what each level of the Unity project held, as the code names it. The scenes
// are not written; art (textures, materials, meshes, sounds, the intro video) is a blank placeholder.
using System;
using System.Reflection;
using UnityEngine;

public static partial class Levels
{
	/// <summary>
	/// Maps each level name to the action that builds it. lite decides which intro component Intro
	/// adds, and every name in GUISettingss.Game gets its own entry that calls Game with that name.
	/// </summary>
	public static void Register(bool lite)
	{
		Engine.Levels["Intro"] = () => Intro(lite);
		Engine.Levels["Settings"] = Settings;
		Engine.Levels["About"] = () => Menu(typeof(GUIAbout));
		Engine.Levels["Instructions"] = () => Menu(typeof(GUIInstructions));
		// Copying game into g gives each lambda its own name to capture.
		foreach (string game in GUISettingss.Game) { string g = game; Engine.Levels[g] = () => Game(g); }
	}

	// A new object with these components, under a parent, their blank art filled in.
	public static GameObject Make(string name, Transform parent, params Type[] types)
	{
		var g = new GameObject(name, types);
		if (parent != null) g.transform.parent = parent;
		// Fill runs on every component of the object and its children, the Transform included.
		// Inside a level builder, Engine.LoadLevel holds Awake back until the builder returns, so
		// the blanks are in place before any Awake reads them.
		foreach (Component c in g.GetComponentsInChildren<Component>()) Fill(c);
		return g;
	}

	/// <summary>
	/// Gives each null public instance field of a skin, style, texture, material or movie type a
	/// blank named after the field, and leaves set fields alone. Components of type track, roadMap
	/// and blur keep null textures. Every AudioSource gets a new two-second clip named after its
	/// object, which replaces any clip it had.
	/// </summary>
	static void Fill(Component c)
	{
		foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			if (f.GetValue(c) != null) continue;
			if (f.FieldType == typeof(GUISkin)) f.SetValue(c, new GUISkin { name = f.Name });
			else if (f.FieldType == typeof(GUIStyle)) f.SetValue(c, new GUIStyle(f.Name));
			else if (f.FieldType == typeof(Texture2D) && !(c is track || c is roadMap || c is blur)) f.SetValue(c, Blank(f.Name));
			else if (f.FieldType == typeof(Material)) f.SetValue(c, new Material { name = f.Name });
			else if (f.FieldType == typeof(MovieTexture)) f.SetValue(c, new MovieTexture { name = f.Name, duration = 3 });
		}
		if (c is AudioSource a) a.clip = new AudioClip { name = c.gameObject.name, length = 2 };
	}

	public static Texture2D Blank(string name) => new Texture2D(4, 4) { name = name };

	static Texture2D[] Blanks(string name, int n)
	{
		var t = new Texture2D[n];
		for (int i = 0; i < n; i++) t[i] = Blank(name + i);
		return t;
	}

	public static Camera MainCamera(string name = "Main Camera")
	{
		GameObject cam = Make(name, null, typeof(Camera), typeof(AudioSource));
		cam.tag = "MainCamera";
		return cam.camera;
	}

	static void Intro(bool lite)
	{
		MainCamera();
		if (lite)
			Make("Intro", null, typeof(AudioSource), typeof(dw)).GetComponent<dw>().lite = true;
		else
			Make("Intro", null, typeof(AudioSource), typeof(PlayIntroSound));
	}

	static void Settings()
	{
		MainCamera();
		GameObject gui = Make("GUI", null, typeof(GUISettingss), typeof(GUINavegation), typeof(AudioSource));
		GUISettingss s = gui.GetComponent<GUISettingss>();
		// One track and one island texture per entry of GUISettingss.Game, and nine colours to
		// match the ColorSelector objects numbered 0 to 8 below.
		s.trackTexture = Blanks("track", GUISettingss.Game.Length);
		s.islandTexture = Blanks("island", GUISettingss.Game.Length);
		s.colorsList = Blanks("color", 9);
		s.rendTexture = new RenderTexture(400, 400, 16) { name = "rendTexture" };
		Make("ConnectionGUI", null, typeof(GUIQuabetix), typeof(NetworkLevelLoad), typeof(AudioSource));
		// i = 0 builds CarLeft with addition -1, and i = 1 builds CarRight with +1.
		for (int i = 0; i < 2; i++)
		{
			GameObject arrow = Make(i == 0 ? "CarLeft" : "CarRight", null, typeof(MeshRenderer), typeof(BoxCollider), typeof(CarSelector));
			arrow.GetComponent<CarSelector>().addition = i == 0 ? -1 : 1;
		}
		for (int i = 0; i < 9; i++)
			Make("Color" + i, null, typeof(MeshRenderer), typeof(BoxCollider), typeof(ColorSelector)).GetComponent<ColorSelector>().mynumber = i;
	}

	static void Menu(Type screen)
	{
		MainCamera();
		Make("GUI", null, screen, typeof(GUINavegation), typeof(AudioSource));
	}
}
