using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

// Starts a new player for each test: fresh objects, own PlayerPrefs folder, output kept.
public abstract class Harness : IDisposable
{
	protected readonly StringWriter output = new StringWriter();
	protected readonly string folder = Path.Combine(Path.GetTempPath(), "islandracer-test-" + Guid.NewGuid().ToString("N"));

	protected Harness()
	{
		Directory.CreateDirectory(Path.Combine(folder, "Documents"));
		// Prefs and home point into this test's folder, so files saved by one test are not seen by
		// another.
		Environment.SetEnvironmentVariable("ISLANDRACER_PREFS", folder);
		Environment.SetEnvironmentVariable("HOME", folder);
		Engine.Out = output;
		Engine.Reset();
		GUIAbout.macappstore = false;
		GUINavegation.loading = false;
		Levels.Register(false);
	}

	protected WebServer server;

	// The web stand-in on a free port of this machine, where every address the game names goes.
	protected void StartServer()
	{
		// Port 0 lets the system pick a free port; the probe is stopped so the server can bind
		// that port.
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		server = new WebServer();
		server.Start(port);
		Environment.SetEnvironmentVariable("ISLANDRACER_WEB", "http://127.0.0.1:" + port);
	}

	protected void Type(params string[] commands)
	{
		foreach (string c in commands) Program.Run(c);
	}

	protected string Screen => string.Join("\n", GUI.LastPass);

	public virtual void Dispose()
	{
		Environment.SetEnvironmentVariable("ISLANDRACER_WEB", null);
		server?.Stop();
		Engine.Reset();
		Engine.Out = Console.Out;
		// A file still held open must not fail teardown.
		try { Directory.Delete(folder, true); } catch (IOException) { }
	}
}
