/*
 * Drives the online lobby against a live chat server, with the test itself playing a second player
 * named Rival. Before every test the constructor starts the server and clears the lobby statics.
 * It then registers Rival through the web pages, loads Settings and clicks through to log the game
 * in. Rival acts only through Web posts to the room page. After a few seconds the game's reaction
 * is read from its static fields, its screen or the next Rival answer.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using UnityEngine;
using Xunit;

// The game's statics allow one player a process: the test plays the rival by posting to the server.
public class OnlineTests : Harness
{
	/// <summary>
	/// A single client serves every test instance; each request is appended to the base address
	/// taken from ISLANDRACER_WEB.
	/// </summary>
	static readonly HttpClient http = new HttpClient();
	readonly string rivalId;
	/// <summary>
	/// Sent as ajx_last and replaced after each Rival call, so that every answer carries only lines
	/// posted since the previous call.
	/// </summary>
	string lastSeen = "0";

	public OnlineTests()
	{
		StartServer();
		// The statics outlive earlier tests, so the selections, login flags, messages and chat log
		// are reset before this login.
		GUISettingss.selectionMode = 0;
		GUISettingss.selectionGame = 2;
		GUISettingss.selectIsland = 1;
		GUISettingss.selectTrack = 0;
		GUISettingss.countercourse = false;
		GUIQuabetix.loggedin = GUIQuabetix.allTests = false;
		GUIQuabetix.invited = GUIQuabetix.invitedby = GUIQuabetix.opponent = GUIQuabetix.msgstring = string.Empty;
		GUIQuabetix.lastID = "0";
		GUINavegation.chatLog = string.Empty;
		// The reply's eighth line holds ajx_user=parseInt('…'); and stripping that wrapper leaves
		// Rival's id for later posts and logout.
		string page = Web("/RacingRoom/blab.php?blab_name=available%23Rival");
		rivalId = page.Split('\n')[7].Replace("ajx_user=parseInt('", "").Replace("');", "");
		Engine.LoadLevel("Settings");
		Type("frames 2", "click Online", "click Check & Login", "seconds 8");
	}

	string Web(string path, Dictionary<string, string> form = null)
	{
		string url = Environment.GetEnvironmentVariable("ISLANDRACER_WEB") + path;
		// With no form the path is fetched by GET, and with one the fields go as a url-encoded
		// POST. Both block on Result and return the body text.
		return form == null ? http.GetStringAsync(url).Result : http.PostAsync(url, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
	}

	// The rival posts a line (or only shows it is there) and reads what was said since its last visit.
	string Rival(string line = "")
	{
		string answer = Web("/RacingRoom/aroom.php", new Dictionary<string, string> { ["ajx_user"] = rivalId, ["ajx_name"] = "available#Rival", ["ajx_last"] = lastSeen, ["ajx_line"] = line });
		// The text before the first '^' is the server's marker for the next ajx_last.
		lastSeen = answer.Substring(0, answer.IndexOf('^'));
		return answer;
	}

	string Me => GUIQuabetix.username;

	[Fact]
	public void PlayerListShowsWhoIsInTheRoom()
	{
		Assert.True(GUIQuabetix.loggedin);
		Assert.StartsWith("Trial", Me);
		Assert.Contains("Rival", GUIQuabetix.friendslist);
		Assert.Equal("available", GUIQuabetix.statuslist[Array.IndexOf(GUIQuabetix.friendslist, "Rival")]);
		// The logged-in player appears in its own list with status "me" rather than "available".
		Assert.Equal("me", GUIQuabetix.statuslist[Array.IndexOf(GUIQuabetix.friendslist, Me)]);
		Assert.Contains("Grid \"" + string.Join("|", GUIQuabetix.friendslist) + "\"", Screen);
		// Logging Rival out on the server must drop it from the client's list within three
		// seconds.
		Web("/RacingRoom/logout.php?name=" + rivalId);
		Type("seconds 3");
		Assert.DoesNotContain("Rival", GUIQuabetix.friendslist);
	}

	[Fact]
	public void InvitationAnsweredNoThenYes()
	{
		// The later test changes the leading 004 or the game number 2 to get the two kinds of
		// refusal.
		string invitation = "004 2 False invitation to " + Me + " withpublicip 127.0.0.1 andlocalip 127.0.0.1 natstatus D";
		Rival(invitation);
		Type("seconds 3");
		Assert.Contains("You have been invited to race Tropical On-Road by Rival.", GUIQuabetix.msgstring);
		Type("click No", "seconds 1");
		// Rival() with an empty line posts nothing and returns only what the client sent since the
		// last call.
		Assert.Contains("004 Invitation denied from " + Me + " to Rival", Rival());
		Rival(invitation);
		Type("seconds 3", "click Yes", "seconds 1");
		Assert.Contains("004 Invitation accepted from " + Me + " to Rival", Rival());
		Assert.Equal("Rival", GUIQuabetix.opponent);
		Assert.Equal("Connecting. Please wait...", GUIQuabetix.msgstring);
		Rival("Send Message from Rival to " + Me + " :good luck");
		Type("seconds 3");
		Assert.Contains("Rival   : good luck", GUINavegation.chatLog);
	}

	[Fact]
	public void OwnInvitationsAreRefusedWithTheirMessages()
	{
		// Selecting one's own name must be refused locally, before anything is posted.
		GUIQuabetix.selectfriend = Array.IndexOf(GUIQuabetix.friendslist, Me);
		Type("click Invite");
		Assert.Equal("Please invite another player", GUIQuabetix.errorstring);
		GUIQuabetix.selectfriend = Array.IndexOf(GUIQuabetix.friendslist, "Rival");
		Type("click Invite", "seconds 3");
		Assert.Contains("004 2 False invitation to Rival", Rival());
		Rival("004 Invitation denied from Rival to " + Me);
		Type("seconds 3");
		Assert.Equal("Rival did not accept your invitation.", GUIQuabetix.errorstring);
		Type("seconds 3", "click Invite", "seconds 1");
		// Game number 4 instead of 2 gives a different-game error, while a leading 003 instead of
		// 004 is answered with a different-protocols line.
		Rival("004 4 False invitation to " + Me + " withpublicip 127.0.0.1 andlocalip 127.0.0.1 natstatus D");
		Type("seconds 3");
		Assert.Equal("Rival sent you an invitation to play a different game. Please try again.", GUIQuabetix.errorstring);
		Rival("003 2 False invitation to " + Me + " withpublicip 127.0.0.1 andlocalip 127.0.0.1 natstatus D");
		Type("seconds 3");
		Assert.Contains("003 Different protocols from " + Me + " to Rival", Rival());
	}

	[Fact]
	public void StopGameOfOneSideEndsTheGameOnTheOther()
	{
		// opponent is set before each stop so that both the incoming and the outgoing stop concern
		// Rival.
		GUIQuabetix.opponent = "Rival";
		Rival("Stop Game from Rival to " + Me);
		Type("seconds 2");
		Assert.Equal("Game terminated by Rival", GUIQuabetix.errorstring);
		GUIQuabetix.opponent = "Rival";
		GUINavegation.StopGame();
		Type("seconds 1");
		Assert.Contains("Stop Game from " + Me + " to Rival", Rival());
	}

	[Fact]
	public void HostIslandIsUploadedAndTheGuestDownloadsIt()
	{
		GUISettingss.selectionMode = 2;
		GUISettingss.selectionGame = 0;
		GUISettingss.newisland = true;
		GUIQuabetix.server = true;
		GUINavegation.sameisland = false;
		UnityEngine.Random.seed = 3;
		Engine.LoadLevel("Randomized On-Road");
		Type("seconds 1");
		Assert.True(ModifyTerrain.islandcreated);
		// Cloned so the host's waypoints can still be compared after the level is reloaded for the
		// guest.
		float[] hostWaypoints = (float[])((ModifyTerrain)UnityEngine.Object.FindObjectOfType(typeof(ModifyTerrain))).waypointx.Clone();
		Assert.Contains("Island 1000 stored", output.ToString());

		// The same seed and level are loaded as a guest, and the island stays unbuilt until
		// IslandReady gets the stored id.
		GUIQuabetix.server = false;
		Engine.LoadLevel("Randomized On-Road");
		Type("seconds 1");
		Assert.False(ModifyTerrain.islandcreated);
		ModifyTerrain guest = (ModifyTerrain)UnityEngine.Object.FindObjectOfType(typeof(ModifyTerrain));
		guest.IslandReady("1000");
		Type("seconds 1");
		Assert.True(ModifyTerrain.islandcreated);
		Assert.Equal(hostWaypoints, guest.waypointx);
		Assert.True(GameObject.Find("WP258"));
		// Once the guest has fetched island 1000, the server no longer serves it.
		Assert.False(http.GetAsync(Environment.GetEnvironmentVariable("ISLANDRACER_WEB") + "/IslandRacer/getisland.php?gameID=1000").Result.IsSuccessStatusCode);
	}
}
