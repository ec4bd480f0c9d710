using UnityEngine;
using System.Collections;
[RequireComponent(typeof(NetworkView))]
[System.Serializable]
public class NetworkLevelLoad : MonoBehaviour
{
	public string[] supportedNetworkLevels = new string[]{ "mylevel" };

	private int lastLevelPrefix = 0;

	/// <summary>
	/// Survives level loads so the LoadLevel coroutine can continue after Application.LoadLevel.
	/// Group 1 keeps its RPCs flowing while sending on group 0 is switched off.
	/// </summary>
	public virtual void Awake()
	{
		Object.DontDestroyOnLoad(this);
		networkView.group = 1;
	}

	
	public virtual void Update()
	{
		
		// A copy persisted from another level has been renamed ConnectedGUI. Back in Settings it
		// drops the connection and destroys itself, while a fresh Settings instance keeps its
		// name.
		if (Application.loadedLevelName == "Settings")
		{
			if (gameObject.name == "ConnectedGUI")
			{
				Network.Disconnect();
				MasterServer.UnregisterHost();
				Destroy(gameObject);
			}
			
			
		}
		else
			gameObject.name = "ConnectedGUI";
	}

	[RPC]
	public virtual IEnumerator LoadLevel(string level, int levelPrefix)
	{
		Debug.Log("Loading level " + level + " with prefix " + levelPrefix);

		
		
		lastLevelPrefix = levelPrefix;

		// There is no reason to send any more data over the network on the default channel,
		// because we are about to load the level, thus all those objects will get deleted anyway
		Network.SetSendingEnabled(0, false);


		
		
		// We need to stop receiving because first the level must be loaded first.
		// Once the level is loaded, rpc's and other state update attached to objects in the level are allowed to fire
		Network.isMessageQueueRunning = false;

		// All network views loaded from a level will get a prefix into their NetworkViewID.
		// This will prevent old updates from clients leaking into a newly created scene.
		Network.SetLevelPrefix(levelPrefix);
		Application.LoadLevel(level);

		// Waits two frames so the new level has loaded and its objects exist before messages and
		// sending resume.
		yield return null;
		yield return null;
		
		
		
		// Allow receiving data again
		Network.isMessageQueueRunning = true;

		// Now the level has been loaded and we can start sending out data
		Network.SetSendingEnabled(0, true);

		// Notify our objects that the level and the network is ready
		
		int i = 0;
		GameObject [] gos = (GameObject [])FindObjectsOfType(typeof(GameObject));
		for (;i<gos.Length;i++)
		{

			// Every GameObject is notified; DontRequireReceiver keeps objects without the handler
			// from raising errors.
			gos[i].SendMessage("OnNetworkLoadedLevel", SendMessageOptions.DontRequireReceiver);			
		}
	}

	public virtual IEnumerator OnDisconnectedFromServer()
	{
		
		GUINavegation.chatLog += "\nGame terminated by " + GUIQuabetix.opponent + "\nDisconnecting...";
		GUINavegation.showchat = true;
		yield return new WaitForSeconds(2f);

		GUIQuabetix.hidesome = false;
		GUINavegation.StopGame();
		// State reset and the logout request happen only if the game was not already finished.
		// connectedtoserver is cleared in both cases.
		if (GUINavegation.gamestate != "FINISHED")
		{
			GUIQuabetix.errorstring = "Disconnected from Server";
			StartCoroutine(GUIQuabetix.instance.FadeMessage ());
			GUIQuabetix.hidesome = false;
			GUIQuabetix.invited = string.Empty;
			GUIQuabetix.invitedby = string.Empty;
			GUIQuabetix.opponent = string.Empty;
			GUISettingss.disabled = false;
			GUIQuabetix.loggedin = false;
			GUISettingss.hideoptions = false;
			GUINavegation.gamestate = "FINISHED";
			WWW hs_out = new WWW(GUIQuabetix.servername + "logout.php?name=" + GUIQuabetix.userid);
			yield return hs_out;
			if (string.IsNullOrEmpty(hs_out.error) != true) print("Error: " + hs_out.error);
		}
		GUIQuabetix.connectedtoserver = false;

	}
	
	public virtual void OnConnectedToServer()
	{
		
		GUIQuabetix.connectedtoserver = true;
		
	}

	public virtual void OnPlayerConnected()
	{
	
		GUIQuabetix.connectedtoserver = true;
	
	}

	public virtual void Main()
	{
		
	}
}
