/*
 * Keeps an online game alive by polling the server's room script every two seconds while the
 * player is logged in. The session ends when a poll fails, when the opponent is missing from the
 * user list, or when the opponent sends a stop message. Beam parses each reply into a new last ID,
 * a message block and a user list. Logout clears the shared logged-in flag, which ends Beacon's
 * loop, and SendMsg posts a chat line through the same script.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
[System.Serializable]
public class GUIQuabetixGame : MonoBehaviour
{
	/// <summary>
	/// Counts consecutive polls in which the opponent was absent from the user list; it goes back
	/// to zero whenever the opponent is seen.
	/// </summary>
	private int disconncounter = 0;

	public virtual void Start()
	{
		if (GUINavegation.gamestate == "RESTARTONLINE" && GUISettingss.selectionMode == 2 && GUIQuabetix.loggedin) {
			StartCoroutine (Beacon ());
			// The new state no longer matches the check above, so a later Start does not launch a
			// second polling loop.
			GUINavegation.gamestate = "STARTEDONLINE";
			if (GUINavegation.gamestate == "STARTEDONLINE")
				return;
		
		}
	
	}

	public virtual IEnumerator Beacon()
	{
		while(GUIQuabetix.loggedin == true)
		{
			// Waiting on Beam keeps polls from overlapping, so each cycle is one request followed
			// by a two-second pause.
			yield return StartCoroutine(Beam());
			yield return new WaitForSeconds(2f);
		}
	
	}

	public virtual IEnumerator Beam()
	{
		WWWForm form = new WWWForm();
		form.AddField("ajx_user", GUIQuabetix.userid);
		form.AddField("ajx_name", GUIQuabetix.status + GUIQuabetix.username);
		form.AddField("ajx_last", GUIQuabetix.lastID);
		form.AddField("ajx_zone", 0);
		form.AddField("rnd", 36843314);
		WWW hs_send = new WWW(GUIQuabetix.servername + "aroom.php", form);
		yield return hs_send;
		string data;
		string temp;
		string messages;
		List<string> users;
		string id;
		string[] playernames;
		string[] playerids;
		bool onlineopponent;
		
		if(string.IsNullOrEmpty(hs_send.error) != true)
		{	
			
			GUINavegation.chatLog += "\nGame Room Error: " + hs_send.error;
			GUINavegation.showchat = true;
			yield return new WaitForSeconds(2f);
			// Logout is started without waiting, so the chat is hidden and the mode reset before
			// the logout request finishes.
			StartCoroutine(Logout());
			GUINavegation.showchat = false;
			
			
			GUISettingss.selectionMode = 0;
			
		}
		else
		{
			data = hs_send.text;

			// The reply is split at its first two carets into the last message ID, the message
			// block and the user list; a pipe is appended so the final entry ends like the others.
			GUIQuabetix.lastID = data.Substring(0, data.IndexOf("^"));
			data = data.Substring(data.IndexOf("^")+1);

			messages = data.Substring(0, data.IndexOf("^")) + "|";
			data = data.Substring(data.IndexOf("^")+1) + "|";

			users = new List<string>();
			for (; data.Length > 1; data = data.Substring(data.IndexOf("|")+1))
			{
				// Only the text before each entry's asterisk is kept, so 7#bob*x| yields 7#bob;
				// entries whose kept text contains quabetix in any case are skipped.
				if (data.Substring(0, data.IndexOf("*")).ToLower().IndexOf("quabetix") < 0)
					users.Add(data.Substring(0, data.IndexOf("*")));
			}

			onlineopponent = false;
			if (users.Count > 0)
			{
				playernames = new string[users.Count];
				playerids = new string[users.Count];
				int i;
				
				for (i = 0;i<users.Count;i++)
				{
					playerids[i] = users[i].Substring(0, users[i].IndexOf("#"));
					playernames[i] = users[i].Substring(users[i].IndexOf("#")+1);
					if(GUIQuabetix.opponent == playernames[i])
						onlineopponent = true;
				}
			}
			
			if (!onlineopponent)
			{
				// your opponent has disconnected  .... disconnect
				disconncounter = disconncounter + 1;
				// Logout happens only on the fourth consecutive miss, so with two-second pauses a
				// short gap in the list is tolerated.
				if (disconncounter >3) {
					GUINavegation.chatLog += "\n" + GUIQuabetix.opponent + " is not online. Disconnecting...";
					GUINavegation.showchat = true;
					yield return new WaitForSeconds(2f);
				
					StartCoroutine(Logout());

					GUINavegation.showchat = false;				

					GUISettingss.selectionMode = 0;
				}
			}
			else {
				disconncounter = 0;
			}
			
			while (messages.Length > 1) 
			{
				// Entries look like *x#sender*text|, so *a#bob*Send Message from bob to ann:hi|
				// gives sender bob and the text after the second asterisk.
				messages = messages.Substring(messages.IndexOf("*")+1);
				
				id = messages.Substring(messages.IndexOf("#")+1,messages.IndexOf("*")- messages.IndexOf("#")-1);
				messages = messages.Substring(messages.IndexOf("*")+1);
				temp = messages.Substring(0,messages.IndexOf("|"));
				messages = messages.Substring(messages.IndexOf("|")+1);
					
				// GET GAME MESSAGES
				if(id == GUIQuabetix.opponent && (temp.IndexOf("Stop Game from " + GUIQuabetix.opponent + " to " + GUIQuabetix.username) > -1))
				{
					GUINavegation.chatLog += "\nGame terminated by " + GUIQuabetix.opponent + "\nDisconnecting...";
					GUINavegation.showchat = true;
					yield return new WaitForSeconds(2f);

						
					StartCoroutine(Logout());

					GUINavegation.showchat = false;
				
					GUISettingss.selectionMode = 0;					
				}
				
				
				
				// GET CHAT
				if ((id == GUIQuabetix.opponent )&& (temp.IndexOf("Send Message from " + GUIQuabetix.opponent + " to " + GUIQuabetix.username) > -1)) 
				{
						// The name is padded and cut to eight characters, and only the text after
						// the first colon is shown, e.g. "bob     : hi".
						GUINavegation.chatLog += "\n" + (GUIQuabetix.opponent + "        ").Substring(0,8) + ": " + temp.Substring(temp.IndexOf(":")+1);
						GUINavegation.showchat = true;
				}			
				
			}
				
		}
	
	}
	
	public virtual IEnumerator Logout()
	{
		
		WWW hs_out = new WWW(GUIQuabetix.servername + "login.php?blab_name=" + System.Uri.EscapeDataString(GUIQuabetix.username));
		yield return hs_out;
		if (string.IsNullOrEmpty(hs_out.error) != true) print("Error: " + hs_out.error);
		
		GUISettingss.disabled = false;
		GUIQuabetix.loggedin = false;

	}
	
	public virtual IEnumerator SendMsg(string msg)
	{
		
		WWWForm form = new WWWForm();
		form.AddField("ajx_user", GUIQuabetix.userid);
		form.AddField("ajx_name", GUIQuabetix.status + GUIQuabetix.username);
		form.AddField("ajx_last", GUIQuabetix.lastID);
		form.AddField("ajx_zone", 0);
		form.AddField("rnd", 36843314);
		form.AddField("ajx_line", msg);
		form.AddField("ajx_lbiu", "000");
		form.AddField("ajx_lclr", 0);
		WWW hs_send = new WWW(GUIQuabetix.servername + "aroom.php", form);
		yield return hs_send;
		
		if(string.IsNullOrEmpty(hs_send.error) != true)
		{	
			GUINavegation.chatLog += "\nMessage Error: " + hs_send.error;
			GUINavegation.showchat = true;	
		}
		
	}
	
	
	public virtual void Main()
	{
		
	}
}
