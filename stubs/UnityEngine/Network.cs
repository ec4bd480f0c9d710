// Stand-in for Unity's legacy networking (UnityEngine), plain: two players (two example processes)
// over loopback TCP, whatever address the code names. RPCs reach the view with the same id on the
// other side (views of a level are numbered in creation order); Network.Instantiate makes the copy
// on every peer and sends the owner's transform each frame. Messages are handled on the main thread.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public enum RPCMode { Others, AllBuffered }
	public enum NetworkConnectionError { NoError = 0, ConnectionFailed = 15, CreateSocketOrThreadFailure = -1 }
	public enum NetworkPeerType { Disconnected, Server, Client }
	public enum ConnectionTesterStatus
	{
		Error = -2, Undetermined = -1, PublicIPIsConnectable = 2, PublicIPPortBlocked = 3, PublicIPNoServerStarted = 4,
		LimitedNATPunchthroughPortRestricted = 5, LimitedNATPunchthroughSymmetric = 6, NATpunchthroughFullCone = 7, NATpunchthroughAddressRestrictedCone = 8
	}

	public struct NetworkPlayer
	{
		public string ipAddress => "127.0.0.1";
		public int port => Network.port;
		public string guid => "guid" + Network.port;
	}

	public class NetworkView : Behaviour
	{
		public int group { get; set; }
		internal string id;
		internal bool remote;
		public bool isMine => !remote;
		public void RPC(string name, RPCMode mode, params object[] args)
		{
			if (mode == RPCMode.AllBuffered) Invoke(name, args);
			string line = Network.Line("RPC", new[] { id, name }.Concat(args.Select(Network.Encode)));
			if (mode == RPCMode.AllBuffered) Network.buffer.Add(line);
			Network.Send(line);
		}
		internal void Invoke(string name, object[] args)
		{
			foreach (Component c in gameObject.components.ToArray())
			{
				if (!(c is MonoBehaviour m)) continue;
				MethodInfo mi = c.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (mi == null || mi.GetCustomAttribute<RPC>() == null) continue;
				object r = mi.Invoke(c, args);
				if (r is IEnumerator e) m.StartCoroutine(e);
			}
		}
	}

	public static class Network
	{
		class Peer
		{
			public TcpClient socket;
			public StreamWriter writer;
		}
		internal static int port;
		static int viewCount, instCount;
		static TcpListener listener;
		static readonly List<Peer> peers = new List<Peer>();
		static readonly ConcurrentQueue<(Peer, string)> inbox = new ConcurrentQueue<(Peer, string)>();
		internal static readonly List<string> buffer = new List<string>();
		static readonly List<NetworkView> owned = new List<NetworkView>();

		public static NetworkPeerType peerType { get; private set; }
		public static string natFacilitatorIP { get; set; }
		public static int natFacilitatorPort { get; set; }
		public static string proxyIP { get; set; }
		public static int proxyPort { get; set; }
		public static string connectionTesterIP { get; set; }
		public static int connectionTesterPort { get; set; }
		public static bool isMessageQueueRunning { get; set; } = true;
		public static bool useProxy { get; set; }
		public static bool isServer => peerType == NetworkPeerType.Server;
		public static bool isClient => peerType == NetworkPeerType.Client;
		public static NetworkPlayer player => new NetworkPlayer();

		internal static void Reset() { Disconnect(); while (inbox.TryDequeue(out _)) { } viewCount = 0; }
		internal static void LevelLoaded() => viewCount = 0;
		internal static void Added(NetworkView v) => v.id ??= Application.loadedLevelName + ":" + ++viewCount;

		internal static string Encode(object a) => a is int i ? "i" + i : a is float f ? "f" + f.ToString(CultureInfo.InvariantCulture) : "s" + a;
		static object Decode(string s) => s[0] == 'i' ? int.Parse(s.Substring(1)) : s[0] == 'f' ? (object)float.Parse(s.Substring(1), CultureInfo.InvariantCulture) : s.Substring(1);
		internal static string Line(string kind, IEnumerable<string> fields) => kind + "\t" + string.Join("\t", fields.Select(Uri.EscapeDataString));
		static IEnumerable<string> Numbers(params float[] v) => v.Select(x => x.ToString("R", CultureInfo.InvariantCulture));
		static float[] Floats(string[] f, int from) => f.Skip(from).Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();

		internal static void Send(string line)
		{
			foreach (Peer p in peers.ToArray())
				try { p.writer.WriteLine(line); } catch (IOException) { } catch (ObjectDisposedException) { }
		}

		static void Listen(Peer p)
		{
			p.writer = new StreamWriter(p.socket.GetStream()) { AutoFlush = true };
			lock (peers) peers.Add(p);
			new Thread(() =>
			{
				try
				{
					var reader = new StreamReader(p.socket.GetStream());
					string line;
					while ((line = reader.ReadLine()) != null) inbox.Enqueue((p, line));
				}
				catch (Exception) { }
				inbox.Enqueue((p, "BYE"));
			}) { IsBackground = true }.Start();
		}

		/// <summary>
		/// The connections and nat arguments are ignored, so any number of clients is accepted,
		/// while Unity refuses more than the given count.
		/// </summary>
		public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool nat)
		{
			try
			{
				listener = new TcpListener(IPAddress.Loopback, listenPort);
				listener.Start();
			}
			catch (SocketException) { return NetworkConnectionError.CreateSocketOrThreadFailure; }
			port = listenPort;
			peerType = NetworkPeerType.Server;
			TcpListener l = listener;
			new Thread(() =>
			{
				try { while (true) { var p = new Peer { socket = l.AcceptTcpClient() }; Listen(p); inbox.Enqueue((p, "HELLO")); } }
				catch (Exception) { }
			}) { IsBackground = true }.Start();
			Broadcast("OnServerInitialized", player);
			return NetworkConnectionError.NoError;
		}

		public static NetworkConnectionError Connect(string[] ips, int remotePort) => Connect("127.0.0.1", remotePort);
		public static NetworkConnectionError Connect(string guid) => Connect("127.0.0.1", int.Parse(new string(guid.Where(char.IsDigit).ToArray())));
		public static NetworkConnectionError Connect(string ip, int remotePort)
		{
			var socket = new TcpClient();
			try { socket.Connect(IPAddress.Loopback, remotePort); }
			catch (SocketException)
			{
				Broadcast("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
				return NetworkConnectionError.ConnectionFailed;
			}
			port = ((IPEndPoint)socket.Client.LocalEndPoint).Port;
			peerType = NetworkPeerType.Client;
			var p = new Peer { socket = socket };
			Listen(p);
			inbox.Enqueue((p, "CONNECTED"));
			return NetworkConnectionError.NoError;
		}

		public static void Disconnect()
		{
			bool client = isClient;
			listener?.Stop();
			listener = null;
			foreach (Peer p in peers.ToArray()) p.socket.Close();
			peers.Clear();
			buffer.Clear();
			owned.Clear();
			peerType = NetworkPeerType.Disconnected;
			if (client) inbox.Enqueue((null, "BYE"));
		}

		public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
		{
			GameObject copy = Object.Instantiate(prefab, position, rotation) as GameObject ?? ((Component)prefab).gameObject;
			NetworkView view = copy.GetComponent<NetworkView>();
			if (view != null)
			{
				view.id = "inst:" + port + ":" + ++instCount;
				owned.Add(view);
				string line = Line("INST", new[] { prefab.name, view.id }.Concat(Numbers(position.x, position.y, position.z, rotation.x, rotation.y, rotation.z, rotation.w)));
				buffer.Add(line);
				Send(line);
			}
			return copy;
		}

		static NetworkView View(string id)
		{
			foreach (GameObject g in Engine.objects)
				if (g && g.GetComponent<NetworkView>() is NetworkView v && v.id == id) return v;
			return null;
		}

		// Each frame: the owner's transforms go out, and what came in is handled.
		internal static void Poll()
		{
			owned.RemoveAll(v => !v);
			foreach (NetworkView v in owned)
			{
				Transform t = v.transform;
				Vector3 vel = v.rigidbody ? v.rigidbody.velocity : Vector3.zero;
				Send(Line("SYNC", new[] { v.id }.Concat(Numbers(t.position.x, t.position.y, t.position.z, t.rotation.x, t.rotation.y, t.rotation.z, t.rotation.w, vel.x, vel.y, vel.z))));
			}
			while (isMessageQueueRunning && inbox.TryDequeue(out var item))
			{
				string[] f = item.Item2.Split('\t').Select(Uri.UnescapeDataString).ToArray();
				switch (f[0])
				{
					case "HELLO":
						foreach (string line in buffer) item.Item1.writer.WriteLine(line);
						Broadcast("OnPlayerConnected", player);
						break;
					case "CONNECTED": Broadcast("OnConnectedToServer", null); break;
					case "BYE":
						if (item.Item1 != null) { peers.Remove(item.Item1); item.Item1.socket.Close(); }
						if (isServer) Broadcast("OnPlayerDisconnected", player);
						else { peerType = NetworkPeerType.Disconnected; Broadcast("OnDisconnectedFromServer", null); }
						break;
					case "RPC":
						NetworkView target = View(f[1]);
						if (target == null) { Debug.Log("No network view " + f[1] + " for RPC " + f[2]); break; }
						target.Invoke(f[2], f.Skip(3).Select(Decode).ToArray());
						break;
					case "INST":
						if (!Engine.prefabs.TryGetValue(f[1], out GameObject prefab)) { Debug.Log("No prefab " + f[1]); break; }
						float[] n = Floats(f, 3);
						var copy = (GameObject)Object.Instantiate(prefab, new Vector3(n[0], n[1], n[2]), new Quaternion(n[3], n[4], n[5], n[6]));
						NetworkView view = copy.GetComponent<NetworkView>();
						view.id = f[2];
						view.remote = true;
						break;
					case "SYNC":
						NetworkView synced = View(f[1]);
						if (synced == null) break;
						float[] s = Floats(f, 2);
						synced.transform.position = new Vector3(s[0], s[1], s[2]);
						synced.transform.rotation = new Quaternion(s[3], s[4], s[5], s[6]);
						if (synced.rigidbody) synced.rigidbody.velocity = new Vector3(s[7], s[8], s[9]);
						break;
				}
			}
		}

		/// <summary>
		/// Always false here, while Unity reports whether the machine has a public address.
		/// </summary>
		public static bool HavePublicAddress() => false;
		/// <summary>
		/// Always answers this status at once, while Unity answers Undetermined until its test
		/// against the connection tester finishes.
		/// </summary>
		public static ConnectionTesterStatus TestConnection() => ConnectionTesterStatus.PublicIPIsConnectable;
		public static ConnectionTesterStatus TestConnection(bool force) => ConnectionTesterStatus.PublicIPIsConnectable;
		public static ConnectionTesterStatus TestConnectionNAT() => ConnectionTesterStatus.NATpunchthroughFullCone;
		/// <summary>
		/// Ignored in this stub, so the group keeps sending, while Unity stops sending messages for
		/// that group.
		/// </summary>
		public static void SetSendingEnabled(int group, bool enabled) { }
		/// <summary>
		/// Ignored in this stub, while Unity sets a prefix for the view IDs made after it.
		/// </summary>
		public static void SetLevelPrefix(int prefix) { }
		internal static void Broadcast(string msg, object arg)
		{
			foreach (GameObject g in Engine.objects.ToArray())
				if (g && g.active)
					foreach (Component c in g.components.ToArray())
						if (c is MonoBehaviour m && m.enabled) Engine.Call(m, msg, arg);
		}
	}

	public static class MasterServer
	{
		public static string ipAddress { get; set; }
		public static int port { get; set; }
		/// <summary>
		/// Does nothing, while Unity removes this server's entry from the master server.
		/// </summary>
		public static void UnregisterHost() { }
	}
}
