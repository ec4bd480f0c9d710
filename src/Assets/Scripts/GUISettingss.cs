/*
 * Draws the pre-race menu with Unity's immediate-mode GUI and keeps every choice in static fields
 * that other classes read, such as selectionMode, selectionGame, countercourse and selectCar. On
 * screens narrower than 1280 pixels, each OnGUI pass scales the layout to a 1280-wide canvas. It
 * then cycles island, track, car and colour on button clicks, derives selectionGame from island
 * and track, and builds a three-button mode selector. Modes 0 and 1 show a clickable island
 * preview that sets GUINavegation.loadgame. Mode 2 shows a login form, a friends list with
 * invites, or an invitation dialog, depending on GUIQuabetix state.
 */
using System;
using System.Text;
using UnityScript.Lang;
using UnityEngine;

[Serializable]
public class GUISettingss : MonoBehaviour
{
	[NonSerialized]
	public static int selectionGame;

	[NonSerialized]
	public static int selectionMode;

	[NonSerialized]
	public static int selectIsland;

	[NonSerialized]
	public static int selectTrack;

	[NonSerialized]
	public static int selectCar;

	private int prevGame;

	/// <summary>
	/// Mode seen on the previous OnGUI pass, compared at the end of the pass to detect a mode
	/// change.
	/// </summary>
	private int prevMode;

	[NonSerialized]
	public static float volumeFX = 1f;

	[NonSerialized]
	public static float shootline = 0.5f;

	[NonSerialized]
	public static bool disabled;

	[NonSerialized]
	public static bool hideoptions;

	public GUIStyle colorStyle;

	public Texture2D[] colorsList;

	[NonSerialized]
	public static bool showsettings;

	[NonSerialized]
	public static string player1 = "Player 1";

	[NonSerialized]
	public static string player2 = "Player 2";

	[NonSerialized]
	public static bool music;

	public GUIStyle titleStyle;

	[NonSerialized]
	public static bool sameCar;

	public GUISkin quabetixSkin;

	public GUISkin skintop;

	public GUISkin skinmiddle;

	public GUISkin skinbottom;

	public GUISkin skinrest;

	[NonSerialized]
	public static bool countercourse;

	[NonSerialized]
	public static bool proracer;

	[NonSerialized]
	public static bool noshadows;

	[NonSerialized]
	public static bool activateProxyUse;

	[NonSerialized]
	public static bool proxyUse;

	[NonSerialized]
	public static bool lite;

	public RenderTexture rendTexture;

	public Texture2D[] trackTexture;

	public Texture2D[] islandTexture;

	public Texture2D raceLeft;

	public Texture2D raceRight;

	/// <summary>
	/// Time of the last click on the selected friend row, or of the last selection change; a second
	/// click within 0.4 seconds sends an invite.
	/// </summary>
	private float lastClick;

	[NonSerialized]
	public static string[] Game = { "Randomized On-Road", "Randomized Off-Road", "Tropical On-Road", "Tropical Off-Road", "Mediterranean On-Road", "Mediterranean Off-Road" };

	[NonSerialized]
	public static string[] Island = { "Randomized", "Tropical", "Mediterranean" };

	/// <summary>
	/// Indices 1 and 3 are the counterflow variants that set countercourse. selectTrack / 2 gives 0
	/// for on-road and 1 for off-road.
	/// </summary>
	[NonSerialized]
	public static string[] Track = { "On-Road Regular", "On-Road Counterflow", "Off-Road Regular", "Off-Road Counterflow" };

	[NonSerialized]
	public static string[] GameMode = { "Practice", "Match", "Online" };

	[NonSerialized]
	public static string[] Car = { "Muscle", "Touring", "Rally", "Exotic", "All Terrain", "Fantasy", "Nissan" };

	[NonSerialized]
	public static int myturn = 1;

	/// <summary>
	/// The Color button cycles this from 0 to 8; it starts at the top of that range.
	/// </summary>
	[NonSerialized]
	public static int selectedColor = 8;

	[NonSerialized]
	public static bool newisland = true;

	public GUISkin skinImage;

	public GUISkin skinOnlineList;

	public GUISkin skinOnlineStatus;

	/// <summary>
	/// Time the last invite was sent; an outgoing invite is cancelled 30 seconds after it.
	/// </summary>
	private float inviteTime;

	/// <summary>
	/// Width of the virtual canvas; screens narrower than this get the whole GUI scaled down.
	/// </summary>
	[NonSerialized]
	public static int widthLimit = 1280;

	public GUISettingss()
	{
	}

	public virtual void OnGUI()
	{
		int width = 0;
		int height = 0;
		// Example: a 1024x768 screen gives a scale of 0.8 and a virtual canvas of 1280x960. Every
		// rect below is therefore laid out for at least 1280 pixels of width.
		if (Screen.width < widthLimit)
		{
			GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(0, Vector3.up), new Vector3(1f * Screen.width / widthLimit, 1f * Screen.width / widthLimit, 1));
			width = widthLimit;
			height = widthLimit * Screen.height / Screen.width;
		}
		else
		{
			width = Screen.width;
			height = Screen.height;
		}
		// With hideoptions set, controls start greyed out; GUI.enabled is set back to true after
		// the option toggles near the end of the pass.
		if (hideoptions)
		{
			GUI.enabled = false;
		}
		prevGame = selectionGame;
		GUI.skin = skinrest;
		// The render texture goes down first and the track map is drawn over it with alpha
		// blending; both share the same top-left corner.
		GUI.DrawTexture(new Rect(width / 2 - 460, height / 2 - 140, 400, 400), rendTexture, ScaleMode.StretchToFill, false, 0);
		GUI.DrawTexture(new Rect(width / 2 - 460, height / 2 - 140, 360, 360), trackTexture[selectionGame], ScaleMode.StretchToFill, true, 0);
		// Picks the direction arrow: island 2 reverses the sense of countercourse. countercourse
		// still holds the previous pass's value here, because it is recomputed from selectTrack
		// further down.
		if (selectIsland == 2 && countercourse || selectIsland != 2 && !countercourse)
		{
			GUI.DrawTexture(new Rect(width / 2 - 310, height / 2 - 90, 60, 30), raceLeft, ScaleMode.StretchToFill, true, 0);
		}
		else
		{
			GUI.DrawTexture(new Rect(width / 2 - 310, height / 2 - 90, 60, 30), raceRight, ScaleMode.StretchToFill, true, 0);
		}
		// Each button press advances its index and wraps to 0 past the last entry of the matching
		// name array.
		if (GUI.Button(new Rect(width / 2 - 600, height / 2 - 140, 120, 60), "Island"))
		{
			selectIsland++;
			if (selectIsland > Island.Length - 1)
			{
				selectIsland = 0;
			}
		}
		if (GUI.Button(new Rect(width / 2 - 600, height / 2 - 60, 120, 60), "Track"))
		{
			selectTrack++;
			if (selectTrack > Track.Length - 1)
			{
				selectTrack = 0;
			}
		}
		// Example: island 1 with track 3 gives 1 * 2 + 3 / 2 = 3, "Tropical Off-Road". The
		// counterflow part of the track survives only in countercourse.
		selectionGame = selectIsland * 2 + selectTrack / 2;
		if (selectTrack == 1 || selectTrack == 3)
		{
			countercourse = true;
		}
		else
		{
			countercourse = false;
		}
		// Alignment is changed on the shared skin's label style and reset right after, so later
		// labels are not centred too.
		GUI.skin.label.alignment = TextAnchor.UpperCenter;
		GUI.Label(new Rect(width / 2 - 470, height / 2 - 140, 400, 60), new StringBuilder().Append(Island[selectIsland]).Append(" Island\nTrack ").Append(Track[selectTrack])
			.ToString());
		GUI.skin.label.alignment = TextAnchor.UpperLeft;
		if (GUI.Button(new Rect(width / 2 - 600, height / 2 + 20, 120, 60), "Car"))
		{
			selectCar++;
			if (selectCar > Car.Length - 1)
			{
				selectCar = 0;
			}
		}
		if (GUI.Button(new Rect(width / 2 - 600, height / 2 + 100, 120, 60), "Color"))
		{
			selectedColor++;
			// Wraps after 8, giving nine colour indices from 0 to 8.
			if (selectedColor > 8)
			{
				selectedColor = 0;
			}
		}
		// While disabled is set, the mode selector below is drawn greyed out; the matching check
		// after it turns GUI.enabled back on.
		if (disabled)
		{
			GUI.enabled = false;
		}
		GUI.skin = skintop;
		// Three one-button SelectionGrids act as one selector. Each grid gets selectionMode minus
		// its own offset, so only the grid whose offset equals the mode shows as selected.
		// Clicking a grid returns 0 plus that offset, while unclicked grids return what they were
		// given and leave selectionMode unchanged.
		selectionMode = GUI.SelectionGrid(new Rect(width / 2 + 230, height / 2 - 140, 120, 60), selectionMode, new string[] { GameMode[0] }, 1);
		GUI.skin = skinmiddle;
		selectionMode = 1 + GUI.SelectionGrid(new Rect(width / 2 + 230, height / 2 - 80, 120, 60), selectionMode - 1, new string[] { GameMode[1] }, 1);
		GUI.skin = skinbottom;
		selectionMode = 2 + GUI.SelectionGrid(new Rect(width / 2 + 230, height / 2 - 20, 120, 60), selectionMode - 2, new string[] { GameMode[2] }, 1);
		if (disabled)
		{
			GUI.enabled = true;
		}
		// In modes 0 and 1, an invisible button laid over the island preview image starts the game
		// through GUINavegation.loadgame.
		if (selectionMode < 2)
		{
			GUI.Label(new Rect(width / 2 - 100, height / 2 - 140, 270, 180), islandTexture[selectionGame], string.Empty);
			GUI.skin = skinImage;
			if (GUI.Button(new Rect(width / 2 - 100, height / 2 - 140, 270, 180), string.Empty))
			{
				GUINavegation.loadgame = true;
			}
		}
		else
		{
			GUI.skin = skinrest;
			GUI.skin.label.alignment = TextAnchor.UpperCenter;
			// errorstring is shown under the online panel whichever sub-panel is active.
			GUI.Label(new Rect(width * 0.5f - 400, height * 0.5f + 200, 800, 200), GUIQuabetix.errorstring);
			GUI.skin.label.alignment = TextAnchor.UpperLeft;
			if (!GUIQuabetix.loggedin)
			{
				// The username and password fields are greyed out when disabled is set or
				// GUIAbout.unlocked is false. The unlocked check then turns GUI.enabled back on,
				// and only disabled greys the login button.
				if (disabled)
				{
					GUI.enabled = false;
				}
				if (!GUIAbout.unlocked)
				{
					GUI.enabled = false;
				}
				GUIQuabetix.username = GUI.TextField(new Rect(width * 0.5f - 60, height * 0.5f - 140, 200, 60), GUIQuabetix.username);
				GUIQuabetix.password = GUI.PasswordField(new Rect(width * 0.5f - 60, height * 0.5f - 60, 200, 60), GUIQuabetix.password, '*');
				// The placeholder label appears over the password field only while it is empty.
				if (GUIQuabetix.password == string.Empty)
				{
					GUI.Label(new Rect(width * 0.5f - 30, height * 0.5f - 43, 200, 40), "Password");
				}
				if (!GUIAbout.unlocked)
				{
					GUI.enabled = true;
				}
				if (disabled)
				{
					GUI.enabled = false;
				}
				// Until GUIQuabetix.allTests is set, the button runs TestAndLogin as a coroutine
				// on this component; after that it starts Login instead.
				if (!GUIQuabetix.allTests)
				{
					if (GUI.Button(new Rect(width * 0.5f - 60, height * 0.5f + 20, 200, 60), "Check & Login"))
					{
						StartCoroutine_Auto(GUIQuabetix.instance.TestAndLogin());
					}
				}
				else if (GUI.Button(new Rect(width * 0.5f - 60, height * 0.5f + 20, 200, 60), "Login"))
				{
					StartCoroutine_Auto(GUIQuabetix.instance.Login());
				}
				if (disabled)
				{
					GUI.enabled = true;
				}
				// Register is offered only to unlocked players and opens the registration page in
				// the system browser.
				if (GUIAbout.unlocked)
				{
					if (GUI.Button(new Rect(width * 0.5f - 60, height * 0.5f + 100, 200, 60), "Register"))
					{
						Application.OpenURL("http://www.game-studio.example/Forums/Register.html");
					}
				}
			}
			else if (GUIQuabetix.invitedby == string.Empty && GUIQuabetix.invited == string.Empty)
			{
				// Logged in with no invitation either way, so the friends list is shown.
				GUI.skin = skinImage;
				GUI.Label(new Rect(width * 0.5f - 100, height * 0.5f - 140, 300, 230), string.Empty);
				GUI.skin = skinrest;
				// The scroll content grows by 40 pixels per friend, matching the 40-pixel rows of
				// the grids drawn inside it.
				GUIQuabetix.scrollViewVector = GUI.BeginScrollView(new Rect(width * 0.5f - 90, height / 2f - 122f, 271f, 194f), GUIQuabetix.scrollViewVector, new Rect(0, 0, 255, GUIQuabetix.friendslist.Length * 40));
				GUI.skin = skinOnlineStatus;
				// A blank button covering the selected row records clicks; two clicks within 0.4
				// seconds send an invite, just like the Invite button.
				if (GUI.Button(new Rect(10, GUIQuabetix.selectfriend * 40, 240, 40), string.Empty))
				{
					if (Time.time - lastClick < 0.4f)
					{
						inviteTime = Time.time;
						GUIQuabetix.instance.Invite();
					}
					lastClick = Time.time;
				}
				GUI.skin = skinOnlineList;
				GUIQuabetix.selectfriend = GUI.SelectionGrid(new Rect(0, 0, 255, GUIQuabetix.friendslist.Length * 40), GUIQuabetix.selectfriend, GUIQuabetix.friendslist, 1);
				GUI.skin = skinOnlineStatus;
				// The status column is drawn over the right part of the rows with -1, so no status
				// shows as selected; its return value is discarded.
				GUI.SelectionGrid(new Rect(155, 0, 100, GUIQuabetix.friendslist.Length * 40), -1, GUIQuabetix.statuslist, 1);
				// A selection change also stamps lastClick. A click that picks a new friend,
				// followed quickly by a click on that row, therefore counts as a double click.
				if (GUIQuabetix.selectfriend != GUIQuabetix.prevSelectfriend)
				{
					lastClick = Time.time;
				}
				GUIQuabetix.prevSelectfriend = GUIQuabetix.selectfriend;
				GUI.EndScrollView();
				GUI.skin = skinrest;
				if (GUI.Button(new Rect(width * 0.5f - 100, height * 0.5f + 100, 145, 60), "Invite"))
				{
					inviteTime = Time.time;
					GUIQuabetix.instance.Invite();
				}
				if (GUI.Button(new Rect(width * 0.5f + 55, height * 0.5f + 100, 145, 60), "Logout"))
				{
					StartCoroutine_Auto(GUIQuabetix.instance.Logout());
				}
			}
			else
			{
				// Logged in with an invitation pending: incoming when only invitedby is set,
				// outgoing when invited is set. msgstring carries the text shown.
				GUI.skin = skinImage;
				GUI.Box(new Rect(width * 0.5f - 100, height * 0.5f - 140, 300, 300), string.Empty);
				GUI.skin = skinrest;
				GUI.Label(new Rect(width * 0.5f - 70, height * 0.5f - 120, 240, 200), GUIQuabetix.msgstring);
				if (GUIQuabetix.invited == string.Empty && !GUIQuabetix.hidesome)
				{
					if (GUI.Button(new Rect(width * 0.5f - 50, height * 0.5f + 60, 95, 60), "Yes"))
					{
						// Accepting sends a protocol message naming both players, then copies the
						// inviter's game setup into the local selections.
						StartCoroutine_Auto(GUIQuabetix.instance.SendMsg(new StringBuilder(GUIQuabetix.protocol).Append(" Invitation accepted from ").Append(GUIQuabetix.username).Append(" to ")
							.Append(GUIQuabetix.invitedby)
							.ToString()));
						// Example: tempgame "Mediterranean Off-Road" matches i = 5, giving
						// selectIsland 5 / 2 = 2 and selectTrack 1 * 2 + counterOffset. That is 3
						// for counterflow and 2 otherwise.
						for (int i = 0; i < Game.Length; i++)
						{
							if (GUIQuabetix.tempgame == Game[i])
							{
								selectionGame = i;
								selectIsland = Mathf.RoundToInt(i / 2);
								int counterOffset;
								// The counterflow flag arrives as text and is compared against
								// both capitalisations of true.
								if (GUIQuabetix.tempcountcourse == "true" || GUIQuabetix.tempcountcourse == "True")
								{
									countercourse = true;
									counterOffset = 1;
								}
								else
								{
									countercourse = false;
									counterOffset = 0;
								}
								selectTrack = i % 2 * 2 + counterOffset;
							}
						}
						GUIQuabetix.opponent = GUIQuabetix.invitedby;
						GUIQuabetix.msgstring = "Connecting. Please wait...";
						// Setting invited to our own name, together with hidesome, hides both the
						// Yes/No and Cancel buttons while Gotoplay(2) runs.
						GUIQuabetix.invited = GUIQuabetix.username;
						GUIQuabetix.hidesome = true;
						StartCoroutine_Auto(GUIQuabetix.instance.Gotoplay(2));
					}
					if (GUI.Button(new Rect(width * 0.5f + 55, height * 0.5f + 60, 95, 60), "No"))
					{
						StartCoroutine_Auto(GUIQuabetix.instance.SendMsg(new StringBuilder(GUIQuabetix.protocol).Append(" Invitation denied from ").Append(GUIQuabetix.username).Append(" to ")
							.Append(GUIQuabetix.invitedby)
							.ToString()));
						// Declining clears invitedby. invited was already empty here, so the next
						// pass returns to the friends list.
						GUIQuabetix.msgstring = string.Empty;
						GUIQuabetix.invitedby = string.Empty;
					}
				}
				else if (!GUIQuabetix.hidesome)
				{
					// The outgoing invite is cancelled either by the button or automatically once
					// 30 seconds have passed since inviteTime.
					if (GUI.Button(new Rect(width * 0.5f - 10, height * 0.5f + 60, 120, 60), "Cancel") || Time.time - inviteTime > 30f)
					{
						StartCoroutine_Auto(GUIQuabetix.instance.SendMsg(new StringBuilder(GUIQuabetix.protocol).Append(" Invitation cancelled from ").Append(GUIQuabetix.username).Append(" to ")
							.Append(GUIQuabetix.invited)
							.ToString()));
						GUIQuabetix.msgstring = string.Empty;
						GUIQuabetix.invited = string.Empty;
						GUIQuabetix.invitedby = string.Empty;
					}
					// Runs in the same pass as the automatic cancel. The first timeout turns
					// proxyUse on for later invites and fades in the explanation; the !proxyUse
					// check stops it from repeating.
					if (Time.time - inviteTime > 30f && !proxyUse)
					{
						proxyUse = true;
						GUIQuabetix.errorstring = "Invitation timed out. The Proxy option has been activated for your next invitations.";
						StartCoroutine_Auto(GUIQuabetix.instance.FadeMessage());
					}
				}
			}
		}
		GUI.skin = skinrest;
		music = GUI.Toggle(new Rect(width / 2 + 400, height / 2 - 140, 200, 60), music, "Play Music");
		noshadows = GUI.Toggle(new Rect(width / 2 + 400, height / 2 - 60, 200, 60), noshadows, "Faster Render");
		// Pro Racer can be changed only in mode 1, and New Island only while island 0 is selected.
		if (selectionMode != 1)
		{
			GUI.enabled = false;
		}
		proracer = GUI.Toggle(new Rect(width / 2 + 400, height / 2 + 20, 200, 60), proracer, "Pro Racer");
		if (selectionMode != 1)
		{
			GUI.enabled = true;
		}
		if (selectIsland != 0)
		{
			GUI.enabled = false;
		}
		newisland = GUI.Toggle(new Rect(width / 2 + 400, height / 2 + 100, 200, 60), newisland, "New Island");
		if (selectIsland != 0)
		{
			GUI.enabled = true;
		}
		// Ends the hideoptions greying that began at the top of the pass.
		if (hideoptions)
		{
			GUI.enabled = true;
		}
		// Moving into mode 0 or 1 from any other mode restarts the game through
		// GUINavegation.gamestate; moving into mode 2 does not.
		if (selectionMode != 2 && selectionMode != prevMode)
		{
			GUINavegation.gamestate = "RESTART";
		}
		prevMode = selectionMode;
		GUI.skin = skinrest;
		// Shown when the published version differs from the running one, unless
		// GUIAbout.macappstore is set. The download opened depends on the runtime platform, and
		// Linux goes through xdg-open.
		if (!object.Equals(PlayIntroSound.publmayorversion, PlayIntroSound.mayorversion) && !GUIAbout.macappstore)
		{
			if (GUI.Button(new Rect(width / 2 - 120, height - 60, 240, 60), "Download New Version"))
			{
				if (Application.platform == RuntimePlatform.OSXPlayer)
				{
					Application.OpenURL("http://www.game-studio.example/IslandRacer/downloads/MacOSX/IslandRacer.zip");
				}
				if (Application.platform == RuntimePlatform.WindowsPlayer)
				{
					Application.OpenURL("http://www.game-studio.example/IslandRacer/downloads/Windows/IslandRacer.zip");
				}
				if (Application.platform == RuntimePlatform.LinuxPlayer)
				{
					Boo.Lang.Builtins.shell("xdg-open", "http://www.game-studio.example/IslandRacer/downloads/Linux/IslandRacer.zip");
				}
			}
		}
	}

	public virtual void Main()
	{
	}
}
