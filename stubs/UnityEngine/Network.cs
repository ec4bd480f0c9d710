// Stand-in for Unity's legacy networking (UnityEngine), plain: one player with no peer. RPCs to
// modes that include this player run here at once; nothing leaves this machine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum RPCMode { Server, Others, OthersBuffered, All, AllBuffered }
	public enum NetworkConnectionError { NoError = 0, ConnectionFailed = 15, CreateSocketOrThreadFailure = -1 }
	public enum NetworkPeerType { Disconnected, Server, Client, Connecting }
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
		public override string ToString() => "0";
	}

	public struct NetworkViewID { public int id; }

	public class NetworkView : Behaviour
	{
		public int group { get; set; }
		public NetworkViewID viewID { get; set; }
		public void RPC(string name, RPCMode mode, params object[] args)
		{
			if (mode != RPCMode.All && mode != RPCMode.AllBuffered && !(mode == RPCMode.Server && Network.peerType != NetworkPeerType.Client)) return;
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
		internal static int port;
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
		internal static void Reset() { peerType = NetworkPeerType.Disconnected; port = 0; }
		internal static void Poll() { }
		public static void Disconnect() => peerType = NetworkPeerType.Disconnected;
		public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool nat)
		{
			port = listenPort;
			peerType = NetworkPeerType.Server;
			Broadcast("OnServerInitialized", player);
			return NetworkConnectionError.NoError;
		}
		public static NetworkConnectionError Connect(string[] ips, int remotePort) => Fail();
		public static NetworkConnectionError Connect(string ip, int remotePort) => Fail();
		public static NetworkConnectionError Connect(string guid) => Fail();
		static NetworkConnectionError Fail()
		{
			Broadcast("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
			return NetworkConnectionError.ConnectionFailed;
		}
		public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group) => Object.Instantiate(prefab, position, rotation);
		public static bool HavePublicAddress() => false;
		public static ConnectionTesterStatus TestConnection() => ConnectionTesterStatus.PublicIPIsConnectable;
		public static ConnectionTesterStatus TestConnection(bool force) => ConnectionTesterStatus.PublicIPIsConnectable;
		public static ConnectionTesterStatus TestConnectionNAT() => ConnectionTesterStatus.NATpunchthroughFullCone;
		public static void SetSendingEnabled(int group, bool enabled) { }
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
		public static void UnregisterHost() { }
	}
}
