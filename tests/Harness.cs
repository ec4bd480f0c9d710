using System;
using System.IO;
using UnityEngine;

// Starts a new player for each test: fresh objects, own PlayerPrefs folder, output kept.
public abstract class Harness : IDisposable
{
	protected readonly StringWriter output = new StringWriter();
	protected readonly string folder = Path.Combine(Path.GetTempPath(), "islandracer-test-" + Guid.NewGuid().ToString("N"));

	protected Harness()
	{
		Directory.CreateDirectory(Path.Combine(folder, "Documents"));
		Environment.SetEnvironmentVariable("ISLANDRACER_PREFS", folder);
		Environment.SetEnvironmentVariable("HOME", folder);
		Engine.Out = output;
		Engine.Reset();
		GUIAbout.macappstore = false;
		Levels.Register(false);
	}

	protected void Type(params string[] commands)
	{
		foreach (string c in commands) Program.Run(c);
	}

	protected string Screen => string.Join("\n", GUI.LastPass);

	public virtual void Dispose()
	{
		Engine.Reset();
		Engine.Out = Console.Out;
		try { Directory.Delete(folder, true); } catch (IOException) { }
	}
}
