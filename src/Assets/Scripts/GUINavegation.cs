/*
 * Draws the top navigation bar, the online chat window and the end-of-race prompt, and carries out
 * level changes, the license check and logout through static flags that other scripts can set.
 * Update acts on checklicense, loadgame and gologout and clears each one, so setting a flag causes
 * one action on a following frame. OnGUI scales the interface when the screen is narrower than
 * GUISettingss.widthLimit, and during an online race it replaces the page buttons with Chat and
 * Logout. checkPPPRegister posts to two GUIAbout addresses to match this machine and lower the
 * koins count. OnApplicationQuit saves settings to PlayerPrefs and unpacks a waiting Data.zip.
 */
using System;
using System.Collections;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class GUINavegation : MonoBehaviour
{
    /// <summary>
    /// While true, the end-of-race box is drawn once finished is set; declining or cancelling sets
    /// it false to hide the box while finished stays true.
    /// </summary>
    [NonSerialized]
    public static bool messagenabler;
    [NonSerialized]
    public static bool finished;
    [NonSerialized]
    public static object winner;
    /// <summary>
    /// Tested through RuntimeServices.ToBool; a true value makes Update run one license check and
    /// then reset this to false.
    /// </summary>
    [NonSerialized]
    public static object checklicense;
    /// <summary>
    /// Label of the first bar button: "Game" on the About, Settings and Instructions levels, "New
    /// Game" on any other level.
    /// </summary>
    [NonSerialized]
    public static object gamebutton;
    private int scstate;
    [NonSerialized]
    public static bool showchat;
    public Rect chatwindowRect;
    private string myText;
    public GUIStyle chatStyle;
    /// <summary>
    /// Set just before a game level loads; while true, OnGUI draws only the "Loading..." label.
    /// </summary>
    [NonSerialized]
    public static bool loading;
    public GameObject loadingImage;
    public GUIText finishtext;
    public GUISkin quabetixSkin;
    public GUISkin skinleft;
    public GUISkin skincenter;
    public GUISkin skinright;
    public GUISkin skinalone;
    /// <summary>
    /// Set by the restart choices in the end-of-race box; Start clears it only on the Settings
    /// level, so loading a game level keeps it.
    /// </summary>
    [NonSerialized]
    public static bool sameisland;
    /// <summary>
    /// Request flag: Update clears it and loads the selected game level, the same steps as the
    /// first bar button.
    /// </summary>
    [NonSerialized]
    public static bool loadgame;
    /// <summary>
    /// Virtual GUI size; it equals the screen size unless OnGUI scales the interface down.
    /// </summary>
    private int maxwidth;
    private int maxheight;
    /// <summary>
    /// Set by the static StopGame, which has no instance to start a coroutine on; Update clears it
    /// and runs Logout here.
    /// </summary>
    [NonSerialized]
    public static bool gologout;
    public GUINavegation()
    {
        myText = string.Empty;
    }
    [NonSerialized]
    public static int currentplayer = 1;
    /// <summary>
    /// Race state string; the values used here are "RESTART", "RESTARTONLINE", "STARTEDONLINE" and
    /// "FINISHED".
    /// </summary>
    [NonSerialized]
    public static string gamestate = "RESTART";
    [NonSerialized]
    public static Vector3[] initposition = new Vector3[22];
    [NonSerialized]
    public static string chatLog = string.Empty;
    /// <summary>
    /// Resets the shared per-scene state each time this script starts. Resetting
    /// GUIAbout.coincharged allows one new charge in every level that contains this script.
    /// </summary>
    public virtual void Start()
    {
        gologout = false;
        loadgame = false;
        chatLog = string.Empty;
        chatwindowRect = new Rect(Screen.width / 2 - 100, Screen.height / 2 - 150, 200, 300);
        messagenabler = true;
        finished = false;
        winner = string.Empty;
        GUIAbout.coincharged = false;
        checklicense = false;
        if (Application.loadedLevelName == "Settings")
        {
            sameisland = false;
        }
    }
    public virtual void Update()
    {
        if (RuntimeServices.ToBool(checklicense))
        {
            // The check passes with an unlock or with koins left; a charge runs only if one has
            // not already been made since Start.
            if (GUIAbout.unlocked || GUIAbout.koins > 0)
            {
                if (!GUIAbout.coincharged && GUIAbout.koins > 0)
                {
                    StartCoroutine_Auto(checkPPPRegister());
                }
            }
            else
            {
                // With no unlock and no koins, an online session is stopped first and the About
                // level is loaded.
                if (GUISettingss.selectionMode == 2 && GUIQuabetix.loggedin)
                {
                    StopGame();
                }
                Application.LoadLevel("About");
            }
            checklicense = false;
        }
        // Enter sends chat only on game levels with the chat open; empty text is ignored.
        if (Application.loadedLevelName != "About" && Application.loadedLevelName != "Settings" && Application.loadedLevelName != "Instructions")
        {
            gamebutton = "New Game";
            if (showchat)
            {
                if (Input.GetKeyDown("return") || Input.GetKeyDown("enter"))
                {
                    if (myText != string.Empty)
                    {
                        SendChatMsg();
                    }
                }
            }
        }
        else
        {
            gamebutton = "Game";
        }
        if (loadgame)
        {
            loadgame = false;
            if (finishtext)
            {
                finishtext.text = string.Empty;
            }
            gamestate = "RESTART";
            loading = true;
            Application.LoadLevel(GUISettingss.Game[GUISettingss.selectionGame]);
        }
        // Runs Logout on this instance for a StopGame call made from anywhere.
        if (gologout)
        {
            gologout = false;
            StartCoroutine_Auto(Logout());
        }
    }
    public virtual void OnGUI()
    {
        // Scales the GUI to fit widthLimit. For example, if widthLimit were 1000 on an 800 by 600
        // screen, the scale is 0.8, maxwidth is 1000 and maxheight is 1000 * 600 / 800 = 750, so
        // layout uses 1000 by 750 coordinates. The rotation has a zero angle, so only the scale
        // applies.
        if (Screen.width < GUISettingss.widthLimit)
        {
            GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(0f, new Vector3(0f, 1f, 0f)), new Vector3(1f * Screen.width / GUISettingss.widthLimit, 1f * Screen.width / GUISettingss.widthLimit, 1f));
            maxwidth = GUISettingss.widthLimit;
            maxheight = GUISettingss.widthLimit * Screen.height / Screen.width;
        }
        else
        {
            maxwidth = Screen.width;
            maxheight = Screen.height;
        }
        if (loading)
        {
            GUI.skin = skinalone;
            GUI.Label(new Rect(maxwidth - 100, maxheight - 50, 80, 30), "Loading...");
        }
        else
        {
            // During an online race, the bar shows only Chat and Logout.
            if (GUISettingss.disabled && gamestate == "STARTEDONLINE")
            {
                GUI.skin = skinleft;
                if (GUI.Button(new Rect(maxwidth / 2 - 120, 0, 120, 60), "Chat"))
                {
                    showchat = !showchat;
                }
                if (showchat)
                {
                    // A null skin makes the chat window use the default skin rather than the bar
                    // skins.
                    GUI.skin = null;
                    chatwindowRect = GUI.Window(0, chatwindowRect, new GUI.WindowFunction(ChatWindow), "Chat");
                }
                GUI.skin = skinright;
                if (GUI.Button(new Rect(maxwidth / 2, 0, 120, 60), "Logout"))
                {
                    StopGame();
                }
            }
            else
            {
                // In mode 2 the page buttons are drawn disabled. GUI.enabled is turned back on
                // after them so the end-of-race buttons stay usable.
                if (GUISettingss.selectionMode == 2)
                {
                    GUI.enabled = false;
                }
                GUI.skin = skinleft;
                // gamebutton is an object, so GUI.Button is resolved at run time and its result is
                // converted with ToBool.
                if (RuntimeServices.ToBool(UnityRuntimeServices.Invoke(typeof(GUI), "Button", new object[] { new Rect(maxwidth / 2 - 240, 0, 120, 60), gamebutton }, typeof(MonoBehaviour))))
                {
                    if (finishtext)
                    {
                        finishtext.text = string.Empty;
                    }
                    gamestate = "RESTART";
                    loading = true;
                    Application.LoadLevel(GUISettingss.Game[GUISettingss.selectionGame]);
                }
                GUI.skin = skincenter;
                // On the current page, a one-cell SelectionGrid at index 0 is drawn as a selected
                // tab instead of a button; its return value is ignored, so the page cannot reload
                // itself.
                if (Application.loadedLevelName == "Settings")
                {
                    GUI.SelectionGrid(new Rect(maxwidth / 2 - 120, 0, 120, 60), 0, new string[] { "Settings" }, 1);
                }
                else
                {
                    if (GUI.Button(new Rect(maxwidth / 2 - 120, 0, 120, 60), "Settings"))
                    {
                        if (finishtext)
                        {
                            finishtext.text = string.Empty;
                        }
                        Destroy(GameObject.Find("ConnectionGUI"));
                        Application.LoadLevel("Settings");
                    }
                }
                if (Application.loadedLevelName == "Instructions")
                {
                    GUI.SelectionGrid(new Rect(maxwidth / 2, 0, 120, 60), 0, new string[] { "Instructions" }, 1);
                }
                else
                {
                    if (GUI.Button(new Rect(maxwidth / 2, 0, 120, 60), "Instructions"))
                    {
                        if (finishtext)
                        {
                            finishtext.text = string.Empty;
                        }
                        Application.LoadLevel("Instructions");
                    }
                }
                GUI.skin = skinright;
                if (Application.loadedLevelName == "About")
                {
                    GUI.SelectionGrid(new Rect(maxwidth / 2 + 120, 0, 120, 60), 0, new string[] { "About" }, 1);
                }
                else
                {
                    if (GUI.Button(new Rect(maxwidth / 2 + 120, 0, 120, 60), "About"))
                    {
                        if (finishtext)
                        {
                            finishtext.text = string.Empty;
                        }
                        Application.LoadLevel("About");
                    }
                }
                if (GUISettingss.selectionMode == 2)
                {
                    GUI.enabled = true;
                }
            }
            GUI.skin = skinalone;
            // Only the side without GUIQuabetix.server gets the Yes/No question; the server side
            // waits and can only cancel.
            if (finished && messagenabler)
            {
                GUI.Label(new Rect(maxwidth / 2 - 200, maxheight / 2 - 150, 400, 300), string.Empty, (GUIStyle)"box");
                if (!GUIQuabetix.server)
                {
                    GUI.Label(new Rect(maxwidth / 2 - 120, maxheight / 2 - 80, 260, 100), GUITimer.playAgainMessage + "Do you want to start a new race?");
                    if (GUI.Button(new Rect(maxwidth / 2 - 70, maxheight / 2 + 40, 60, 60), "Yes"))
                    {
                        // Yes hides the box by clearing finished and asks for an online restart on
                        // the same island through GUIQuabetix.restartGame and gamestate.
                        finished = false;
                        GUIQuabetix.restartGame = true;
                        sameisland = true;
                        gamestate = "RESTARTONLINE";
                    }
                    if (GUI.Button(new Rect(maxwidth / 2 + 10, maxheight / 2 + 40, 60, 60), "No"))
                    {
                        finished = true;
                        messagenabler = false;
                        if (GUISettingss.selectionMode == 2 && GUIQuabetix.loggedin)
                        {
                            StopGame();
                        }
                    }
                }
                else
                {
                    // These assignments repeat on every frame the box is drawn, so the server
                    // stays in the restart state until it cancels.
                    GUI.Label(new Rect(maxwidth / 2 - 120, maxheight / 2 - 80, 240, 100), GUITimer.playAgainMessage + "Please wait until the other player accepts to start over.");
                    sameisland = true;
                    gamestate = "RESTARTONLINE";
                    if (GUI.Button(new Rect(maxwidth / 2 - 60, maxheight / 2 + 40, 120, 60), "Cancel"))
                    {
                        finished = true;
                        messagenabler = false;
                        if (GUISettingss.selectionMode == 2 && GUIQuabetix.loggedin)
                        {
                            StopGame();
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Positions here are relative to the window. The tiny empty button at the top left closes the
    /// chat.
    /// </summary>
    public virtual void ChatWindow(int windowID)
    {
        if (GUI.Button(new Rect(5, 5, 10, 10), string.Empty))
        {
            showchat = false;
        }
        GUI.Label(new Rect(5, 20, chatwindowRect.width - 10, chatwindowRect.height - 55), chatLog, chatStyle);
        myText = GUI.TextField(new Rect(5, chatwindowRect.height - 25, chatwindowRect.width - 50, 20), myText);
        if (GUI.Button(new Rect(chatwindowRect.width - 45, chatwindowRect.height - 25, 42, 20), "Send"))
        {
            if (myText != string.Empty)
            {
                SendChatMsg();
            }
        }
        GUI.DragWindow();
        // After the mouse is released, the window's centre is tested against the screen grown by
        // half the window size on each side. It fails only when the window is fully off-screen.
        // For example, at width 200, a centre x of -150 means the window spans -250 to -50, so it
        // is moved back to a 200 by 300 window in the middle.
        if (Input.GetMouseButtonUp(0))
        {
            Rect rect = new Rect(0f - chatwindowRect.width / 2f, 0f - chatwindowRect.height / 2f, (float)maxwidth + chatwindowRect.width, (float)maxheight + chatwindowRect.height);
            Vector2 vector = new Vector2(chatwindowRect.x + chatwindowRect.width / 2f, chatwindowRect.y + chatwindowRect.height / 2f);
            if (!rect.Contains(vector))
            {
                chatwindowRect = new Rect(maxwidth / 2 - 100, maxheight / 2 - 150, 200, 300);
            }
        }
    }
    /// <summary>
    /// Posts the stored code to GUIAbout.thepaddress and parses the reply. The reply has "&lt;br"
    /// removed and is split on "&gt;": part 1 is compared with this machine's address and part 2 is
    /// the koins count. For example, "a&lt;br&gt;b&lt;br&gt;3" becomes "a&gt;b&gt;3", which gives
    /// "b" and 3.
    /// </summary>
    public virtual IEnumerator checkPPPRegister()
    {
        int tempkoins = default(int);
        WWWForm myform = new WWWForm();
        myform.AddField("id", "null");
        myform.AddField("Key", PlayIntroSound.thecode);
        WWW macaddress_post = new WWW(GUIAbout.thepaddress, myform);
        yield return macaddress_post;
        string theresult;
        // A request error turns the result into "Error", which never matches the address, so
        // nothing is charged.
        if (!string.IsNullOrEmpty(macaddress_post.error))
        {
            theresult = "Error";
        }
        else
        {
            theresult = macaddress_post.text;
            if (theresult != null && theresult != string.Empty)
            {
                theresult = theresult.Replace("<br", string.Empty);
                String[] lines = theresult.Split(new char[] { char.Parse(">") });
                theresult = lines[1];
                tempkoins = UnityBuiltins.parseInt(lines[2]);
            }
        }
        // A retry after two seconds happens only when the reply text was null; an error or an
        // empty reply skips it.
        if (theresult == null)
        {
            yield return new WaitForSeconds(2);
            macaddress_post = new WWW(GUIAbout.thepaddress, myform);
            yield return macaddress_post;
            if (!string.IsNullOrEmpty(macaddress_post.error))
            {
                theresult = "Error";
            }
            else
            {
                theresult = macaddress_post.text;
                if (theresult != null && theresult != string.Empty)
                {
                    theresult = theresult.Replace("<br", string.Empty);
                    String[] lines = theresult.Split(new char[] { char.Parse(">") });
                    theresult = lines[1];
                    tempkoins = UnityBuiltins.parseInt(lines[2]);
                }
            }
        }
        string themacaddress = GUIAbout.getMacAddress();
        // When the machine matches and koins are left, a second post to theppaddress records the
        // charge. Only if that post succeeds is koins lowered by one locally, the charge marked
        // and the sound played at the effects volume. A mismatch changes nothing.
        if (theresult == themacaddress)
        {
            if (tempkoins < 1)
            {
                GUIAbout.koins = 0;
            }
            else
            {
                myform = new WWWForm();
                myform.AddField("id", "null");
                myform.AddField("Key", PlayIntroSound.thecode);
                macaddress_post = new WWW(GUIAbout.theppaddress, myform);
                yield return macaddress_post;
                if (string.IsNullOrEmpty(macaddress_post.error))
                {
                    GUIAbout.koins = tempkoins - 1;
                    GUIAbout.coincharged = true;
                    audio.volume = GUISettingss.volumeFX;
                    audio.Play();
                }
            }
        }
    }
    /// <summary>
    /// Sends the message to the server and also appends it to the local log at once. The name is
    /// padded or cut to eight characters, so "Al" shows as "Al      : hi".
    /// </summary>
    public virtual void SendChatMsg()
    {
        StartCoroutine_Auto(SendMsg("Send Message from " + GUIQuabetix.username + " to " + GUIQuabetix.opponent + " :" + myText));
        chatLog = chatLog + "\n" + (GUIQuabetix.username + "        ").Substring(0, 8) + ": " + myText;
        myText = string.Empty;
    }
    /// <summary>
    /// Posts one line to the chat room script at GUIQuabetix.servername. An error is only printed,
    /// so a failed send still appears in the local log.
    /// </summary>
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
        if (!string.IsNullOrEmpty(hs_send.error))
        {
            print("Error: " + hs_send.error);
        }
    }
    /// <summary>
    /// Static so other scripts can end an online session. It tells the opponent through
    /// GUIQuabetix.instance, clears the invitation and opponent state, returns to selection mode 0,
    /// removes the remote car and disconnects. The server logout itself happens later, through
    /// gologout.
    /// </summary>
    public static void StopGame()
    {
        GUIQuabetix.instance.StartCoroutine(GUIQuabetix.instance.SendMsg("Stop Game from " + GUIQuabetix.username + " to " + GUIQuabetix.opponent));
        Debug.Log("STOPGAME");
        messagenabler = false;
        gologout = true;
        showchat = false;
        GUISettingss.selectionMode = 0;
        GUIQuabetix.msgstring = string.Empty;
        GUIQuabetix.hidesome = false;
        GUIQuabetix.invited = string.Empty;
        GUIQuabetix.invitedby = string.Empty;
        GUIQuabetix.opponent = string.Empty;
        Destroy(GameObject.Find("CarRemote"));
        GUISettingss.disabled = false;
        GUIQuabetix.loggedin = false;
        GUISettingss.hideoptions = false;
        gamestate = "FINISHED";
        Network.Disconnect();
    }
    /// <summary>
    /// Clears the login flags and then calls the logout script with the user id; an error is only
    /// printed.
    /// </summary>
    public virtual IEnumerator Logout()
    {
        GUISettingss.disabled = false;
        GUIQuabetix.loggedin = false;
        GUISettingss.hideoptions = false;
        WWW hs_out = new WWW(GUIQuabetix.servername + "logout.php?name=" + GUIQuabetix.userid);
        yield return hs_out;
        if (!string.IsNullOrEmpty(hs_out.error))
        {
            print("Error: " + hs_out.error);
        }
    }
    /// <summary>
    /// Saves settings on exit, storing each bool as 1 or 0.
    /// </summary>
    public virtual void OnApplicationQuit()
    {
        PlayerPrefs.SetFloat("VolumeFX", GUISettingss.volumeFX);
        PlayerPrefs.SetInt("Game", GUISettingss.selectionGame);
        PlayerPrefs.SetInt("Mode", GUISettingss.selectionMode);
        PlayerPrefs.SetInt("Car", GUISettingss.selectCar);
        PlayerPrefs.SetFloat("ShootLine", GUISettingss.shootline);
        PlayerPrefs.SetString("Username", GUIQuabetix.username);
        PlayerPrefs.SetString("Password", string.Empty);
        PlayerPrefs.SetInt("ShowSettings", (!GUISettingss.showsettings) ? 0 : 1);
        PlayerPrefs.SetInt("Music", (!GUISettingss.music) ? 0 : 1);
        PlayerPrefs.SetInt("Randomizer", (!GUISettingss.newisland) ? 0 : 1);
        PlayerPrefs.SetInt("CounterCourse", (!GUISettingss.countercourse) ? 0 : 1);
        PlayerPrefs.SetInt("ProRacer", (!GUISettingss.proracer) ? 0 : 1);
        PlayerPrefs.SetInt("FasterRender", (!GUISettingss.noshadows) ? 0 : 1);
        string result;
        if (Application.platform == RuntimePlatform.OSXPlayer)
        {
            // On macOS, a waiting Data.zip is extracted over the Contents folder with overwrite,
            // then deleted.
            if (System.IO.File.Exists("IslandRacer.app/Contents/Data.zip"))
            {
                result = Builtins.shell("unzip", "-od IslandRacer.app/Contents IslandRacer.app/Contents/Data.zip");
                System.IO.File.Delete("IslandRacer.app/Contents/Data.zip");
            }
        }
        if (Application.platform == RuntimePlatform.WindowsPlayer)
        {
            // basePath is dataPath without its last five characters, with backslashes for the
            // script; for example, C:/R/Data would become C:\R.
            string basePath = Application.dataPath.Substring(0, Application.dataPath.Length - 5);
            basePath = basePath.Replace("/", "\\");
            string zipPath = basePath + "\\Data\\Data.zip";
            string tempPath = basePath + "\\Data\\Temp";
            string dataPath = Application.dataPath;
            if (System.IO.File.Exists(dataPath + "/Data.zip"))
            {
                if (System.IO.File.Exists(dataPath + "/Update.vbs"))
                {
                    System.IO.File.Delete(dataPath + "/Update.vbs");
                }
                // Writes a VBScript that recreates a temp folder, extracts the zip into it through
                // Shell.Application, copies the files over basePath with option 16 to answer yes
                // to any prompts, and deletes the temp folder.
                System.IO.StreamWriter streamWriter = System.IO.File.CreateText("Data\\Update.vbs");
                streamWriter.WriteLine("pathToZipFile = \"" + zipPath + "\"");
                streamWriter.WriteLine("extractTemp = \"" + tempPath + "\"");
                streamWriter.WriteLine("extractTo = \"" + basePath + "\"");
                streamWriter.WriteLine("Set oUnzipFSO = CreateObject(\"Scripting.FileSystemObject\")");
                streamWriter.WriteLine("If oUnzipFSO.FolderExists(extractTemp) Then");
                streamWriter.WriteLine("\toUnzipFSO.DeleteFolder(extractTemp)");
                streamWriter.WriteLine("End If");
                streamWriter.WriteLine("oUnzipFSO.CreateFolder(extractTemp)");
                streamWriter.WriteLine("Set objShell = CreateObject(\"Shell.Application\")");
                streamWriter.WriteLine("Set objSource = objShell.NameSpace(pathToZipFile).Items()");
                streamWriter.WriteLine("Set objTarget = objShell.NameSpace(extractTemp)");
                streamWriter.WriteLine("objTarget.CopyHere objSource");
                streamWriter.WriteLine("Set objSource = objShell.NameSpace(extractTemp).Items()");
                streamWriter.WriteLine("Set objTarget = objShell.NameSpace(extractTo)");
                streamWriter.WriteLine("intOptions = 16");
                streamWriter.WriteLine("objTarget.CopyHere objSource, intOptions");
                streamWriter.WriteLine("oUnzipFSO.DeleteFolder(extractTemp)");
                streamWriter.Close();
                // Runs the script with cscript, then deletes both the zip and the script.
                result = Builtins.shell("cscript.exe", "Data/Update.vbs");
                System.IO.File.Delete(dataPath + "/Data.zip");
                System.IO.File.Delete(dataPath + "/Update.vbs");
            }
        }
    }
    public virtual void Main()
    {
    }
}
