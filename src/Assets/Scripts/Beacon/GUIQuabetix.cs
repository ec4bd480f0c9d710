/*
 * Runs the online lobby for a Unity racing game. It picks the networking endpoints and checks
 * whether this machine can be reached through NAT. It then logs in to a web chat room, polls that
 * room every two seconds for the player list and text commands, and brokers invitations that end
 * in a Unity Network server/client connection. The usual path is TestAndLogin, then MyNetworkTest
 * (and sometimes PublicIPTest), then Login, then Beacon looping Beam; Invite and SendMsg post
 * lines to the same room, and Gotoplay turns an accepted invitation into a connection. Most state
 * is static so other GUI scripts can read and set it. Coroutines hand results to each other
 * through flags such as doneTesting, serverinitialized, serverready and connectedtoserver, which
 * the waiting side polls once per frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public class GUIQuabetix : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Name posted to the room after the status prefix; when GUIAbout.unlocked is false, Login
    /// replaces it with a random Trial name.
    /// </summary>
    [NonSerialized]
    public static string username = "Username";
    [NonSerialized]
    public static string password = string.Empty;
    /// <summary>
    /// True from a successful room join until Logout or a failed poll; Beacon keeps polling only
    /// while this stays true.
    /// </summary>
    [NonSerialized]
    public static bool loggedin = false;
    [NonSerialized]
    public static UnityEngine.Vector2 scrollViewVector = UnityEngine.Vector2.zero;
    /// <summary>
    /// Short status line for the GUI; most code that sets it also starts FadeMessage, which blanks
    /// it three seconds later.
    /// </summary>
    [NonSerialized]
    public static string errorstring = string.Empty;
    /// <summary>
    /// Longer prompt text, such as an incoming invitation or a waiting notice.
    /// </summary>
    [NonSerialized]
    public static string msgstring = string.Empty;
    /// <summary>
    /// Room id parsed from the blab.php reply in Login; sent with every poll and message and used
    /// by Logout.
    /// </summary>
    [NonSerialized]
    public static string userid = string.Empty;
    /// <summary>
    /// Text before the first '^' of the last poll reply, echoed back as ajx_last on each poll and
    /// message.
    /// </summary>
    [NonSerialized]
    public static string lastID = "0";
    [NonSerialized]
    public static string servername = "http://www.racing-lobby.example/RacingRoom/";
    /// <summary>
    /// Three-character version tag that starts every invitation; Beam compares the first three
    /// characters of each room line with it.
    /// </summary>
    [NonSerialized]
    public static string protocol = "004";
    /// <summary>
    /// Rebuilt by Beam from the room's user list: each entry's text after '#' is the player name.
    /// </summary>
    [NonSerialized]
    public static string[] friendslist;
    /// <summary>
    /// Same index as friendslist, holding the text before '#' (for example "available" or
    /// "playing"); the local player's own entry is replaced by "me".
    /// </summary>
    [NonSerialized]
    public static string[] statuslist;
    /// <summary>
    /// Index into friendslist and statuslist that Invite reads.
    /// </summary>
    [NonSerialized]
    public static int selectfriend;
    [NonSerialized]
    public static int prevSelectfriend;
    [NonSerialized]
    public static int prevmode;
    /// <summary>
    /// Player whose invitation to us is pending; empty when none.
    /// </summary>
    [NonSerialized]
    public static string invitedby = string.Empty;
    /// <summary>
    /// Player we invited and are waiting on; empty when none. Most of Beam's rules branch on which
    /// of invited and invitedby are set.
    /// </summary>
    [NonSerialized]
    public static string invited = string.Empty;
    /// <summary>
    /// Prefix posted before the username, "available#" or "playing#", which other clients split off
    /// as the status.
    /// </summary>
    [NonSerialized]
    public static string status = string.Empty;
    /// <summary>
    /// Game name and course count taken from the invitation currently offered to the player.
    /// </summary>
    [NonSerialized]
    public static string tempgame = string.Empty;
    [NonSerialized]
    public static string tempcountcourse = string.Empty;
    /// <summary>
    /// Set once a match is agreed; Beam logs out if this player sends Stop Game or drops from the
    /// list.
    /// </summary>
    [NonSerialized]
    public static string opponent = string.Empty;
    [NonSerialized]
    public static string gameID = string.Empty;
    /// <summary>
    /// True on the hosting side of a match, set in Gotoplay.
    /// </summary>
    [NonSerialized]
    public static bool server = true;
    public UnityEngine.GUIStyle listStyle;
    public UnityEngine.GUIStyle listStyleCopy;
    /// <summary>
    /// In Login, true while the wanted name is found in the room.
    /// </summary>
    bool connected = false;
    public float leaveTime;
    /// <summary>
    /// Counts polls in which a pending invitee or opponent was not confirmed present; see Beam.
    /// </summary>
    int disconncounter;
    /// <summary>
    /// Sender's public address, local address and NAT flag parsed from an incoming invitation; the
    /// joining side of Gotoplay uses them to choose how to connect.
    /// </summary>
    private string senderpubip = string.Empty;
    private string senderlocip = string.Empty;
    private bool sendernat = false;
    /// <summary>
    /// Filled by TestAndLogin and embedded in outgoing invitations.
    /// </summary>
    private string myPubIP;
    private string myLocIP;
    /// <summary>
    /// Port for hosting and for direct connections; also quoted in the port-forwarding hints.
    /// </summary>
    private int serverPort = 25002;
    /// <summary>
    /// Any non-empty value after the network test stops TestAndLogin from starting Login.
    /// </summary>
    private string connectionError = string.Empty;
    /// <summary>
    /// Set by MyNetworkTest, or by PublicIPTest when MyNetworkTest hands off to it; TestAndLogin
    /// waits on it.
    /// </summary>
    [NonSerialized]
    public static bool doneTesting = false;
    [NonSerialized]
    public static bool allTests = false;
    [NonSerialized]
    public static bool hidesome = false;
    /// <summary>
    /// Set by Beam when the host's Server ready line arrives; the joining side of Gotoplay waits on
    /// it.
    /// </summary>
    private bool serverready = false;
    /// <summary>
    /// Gotoplay waits up to 25 seconds for this to become true; Start, Login and BackToList reset
    /// it.
    /// </summary>
    [NonSerialized]
    public static bool connectedtoserver = false;
    /// <summary>
    /// Set only by OnServerInitialized; the hosting side of Gotoplay waits up to 20 seconds for it.
    /// </summary>
    private bool serverinitialized = false;
    public UnityEngine.GUIStyle titleStyleRed;
    public UnityEngine.GUIStyle titleStyleBlue;
    /// <summary>
    /// One-shot request consumed by Update, which clears it before sending the LoadLevel RPC.
    /// </summary>
    [NonSerialized]
    public static bool restartGame = false;
    public UnityEngine.GUISkin quabetixSkin;
    public UnityEngine.GUISkin skinrest;
    /// <summary>
    /// Chosen by the network tests: useNAT enables NAT punchthrough when hosting and is advertised
    /// as 'N' or 'D' in invitations; usePRX allows proxy hosting.
    /// </summary>
    bool useNAT;
    bool usePRX = false;
    /// <summary>
    /// First word of the host's Server ready line: either the host's network GUID or, when the host
    /// uses a proxy, "ip:port".
    /// </summary>
    private string serverGUID;
    /// <summary>
    /// "ip:port" recorded by OnServerInitialized when hosting through the proxy.
    /// </summary>
    private string servermsg = string.Empty;
    /// <summary>
    /// Set in Awake to the most recently awakened component.
    /// </summary>
    [NonSerialized]
    public static GUIQuabetix instance;

    public virtual void Awake() { instance = this; }

    /// <summary>
    /// Resets lobby state for a fresh scene and starts fetching the endpoint list in the
    /// background.
    /// </summary>
    public virtual void Start()
    {
        serverPort = 25002;
        useNAT = true;
        usePRX = false;
        StartCoroutine(UpdateServers());
        connectedtoserver = false;
        serverready = false;
        serverinitialized = false;
        leaveTime = 0;
        GUISettingss.disabled = false;
        restartGame = false;
        invited = string.Empty;
        invitedby = string.Empty;
        serverGUID = string.Empty;
        friendslist = new string[0];
        statuslist = new string[0];
        hidesome = false;
    }

    /// <summary>
    /// Reads eight newline-separated lines in a fixed order: master server address and port, NAT
    /// facilitator address and port, proxy address and port, then connection tester address and
    /// port; ports go through parseInt. If the download reports an error, fixed fallback endpoints
    /// are used instead.
    /// </summary>
    public virtual IEnumerator UpdateServers()
    {
        UnityEngine.WWW getserver = new UnityEngine.WWW("http://www.racing-lobby.example/IslandRacer/servers.txt");
        yield return getserver;
        if (string.IsNullOrEmpty(getserver.error))
        {
            string[] lines = getserver.text.Split(new char[]{'\n'});
            UnityEngine.MasterServer.ipAddress = lines[0];
            UnityEngine.MasterServer.port = UnityScript.Lang.UnityBuiltins.parseInt(lines[1]);
            UnityEngine.Network.natFacilitatorIP = lines[2];
            UnityEngine.Network.natFacilitatorPort = UnityScript.Lang.UnityBuiltins.parseInt(lines[3]);
            UnityEngine.Network.proxyIP = lines[4];
            UnityEngine.Network.proxyPort = UnityScript.Lang.UnityBuiltins.parseInt(lines[5]);
            UnityEngine.Network.connectionTesterIP = lines[6];
            UnityEngine.Network.connectionTesterPort = UnityScript.Lang.UnityBuiltins.parseInt(lines[7]);
        }
        else
        {
            UnityEngine.MasterServer.ipAddress = "203.0.113.10";
            UnityEngine.MasterServer.port = 7778;
            UnityEngine.Network.natFacilitatorIP = "203.0.113.10";
            UnityEngine.Network.natFacilitatorPort = 7779;
            UnityEngine.Network.proxyIP = "203.0.113.10";
            UnityEngine.Network.proxyPort = 7780;
            UnityEngine.Network.connectionTesterIP = "203.0.113.10";
            UnityEngine.Network.connectionTesterPort = 7781;
        }
    }

    public virtual void Update()
    {
        // Leaving the lobby for the About or Instructions scene ends the room session and any
        // Unity network connection.
        if (UnityEngine.Application.loadedLevelName == "About" || UnityEngine.Application.loadedLevelName == "Instructions")
            if (loggedin)
            {
                StartCoroutine(Logout());
                UnityEngine.Network.Disconnect();
            }
        if (restartGame)
        {
            restartGame = false;
            // AllBuffered makes the RPC run locally and on every peer, including ones that connect
            // later; the arguments are the selected game's name and 1.
            GetComponent<UnityEngine.NetworkView>().RPC("LoadLevel", UnityEngine.RPCMode.AllBuffered
            , new object[]{
                GUISettingss.Game[GUISettingss.selectionGame],
                1});
        }
    }

    /// <summary>
    /// Joins the room in two phases. First it makes sure the chosen name is not already present,
    /// verifying forum credentials when the game is unlocked or picking a free Trial name
    /// otherwise. Then it registers through blab.php and starts Beacon. Each failure re-enables the
    /// settings GUI, leaves loggedin false and fades the error.
    /// </summary>
    public virtual IEnumerator Login()
    {
        servermsg = string.Empty;
        serverGUID = string.Empty;
        connectedtoserver = false;
        serverready = false;
        serverinitialized = false;
        // Set before any request so the join and the first polls announce the player as available.
        status = "available#";
        GUISettingss.disabled = true;
        if (GUIAbout.unlocked)
        {
            UnityEngine.WWWForm loginform = new UnityEngine.WWWForm();
            loginform.AddField("req_username", username);
            loginform.AddField("req_password", password);
            UnityEngine.WWW login = new UnityEngine.WWW("https://www.racing-lobby.example/forum/GameLogin.php", loginform);
            errorstring = "Connecting. Please wait...";
            yield return login;
            if (!string.IsNullOrEmpty(login.error))
            {
                errorstring = "Error: " + login.error;
                GUISettingss.disabled = false;
                loggedin = false;
                StartCoroutine(FadeMessage());
                yield break;
            }
            // The login page signals bad credentials only through this text in its body, not
            // through an HTTP error.
            if (login.text.IndexOf("NOT AUTHORIZED") > -1)
            {
                errorstring = "Please fill in the correct username and password";
                GUISettingss.disabled = false;
                loggedin = false;
                StartCoroutine(FadeMessage());
                yield break;
            }
            // Polls the room under a name containing "quabeTix", which Beam filters out of every
            // client's player list, to read who is present without joining as the player.
            UnityEngine.WWWForm loginh = new UnityEngine.WWWForm();
            loginh.AddField("ajx_user", 1);
            loginh.AddField("ajx_name", "checking#quabeTix");
            loginh.AddField("ajx_last", 0);
            loginh.AddField("ajx_zone", 0);
            loginh.AddField("rnd", 36843315);
            UnityEngine.WWW loginn = new UnityEngine.WWW(servername + "aroom.php", loginh);
            yield return loginn;
            connected = false;
            if (!string.IsNullOrEmpty(loginn.error))
            {
                errorstring = "Error: " + loginn.error;
                GUISettingss.disabled = false;
                loggedin = false;
                StartCoroutine(FadeMessage());
                yield break;
            }
            string splitStr = loginn.text;
            // Drops the first two '^'-separated sections to reach the user list, then appends '|'
            // so the last entry is terminated like the others. Each loop takes the text before the
            // next '*' and jumps past the next '|'. For "7^m^available#Ann*a|playing#Bob*b" the
            // entries are "available#Ann" and "playing#Bob".
            splitStr = splitStr.Substring(splitStr.IndexOf("^") + 1);
            splitStr = splitStr.Substring(splitStr.IndexOf("^") + 1) + "|";
            List<string> currentfriend = new List<string>();
            while (splitStr.Length > 1)
            {
                currentfriend.Add(splitStr.Substring(0, splitStr.IndexOf("*")));
                splitStr = splitStr.Substring(splitStr.IndexOf("|") + 1);
            }
            for (int i = 0; i < currentfriend.Count; i++)
            {
                // Containment test, so any entry whose text includes the name counts as a match.
                if (currentfriend[i].IndexOf(username) > -1)
                    connected = true;
            }
            UnityEngine.WWW hs_out = new UnityEngine.WWW(servername + "logout.php?name=00001");
            yield return hs_out;
        }
        else
        {
            connected = true;
            while (connected)
            {
                // Random.Range with integers excludes the upper bound, giving Trial100 to
                // Trial999; the loop repeats until no room entry contains the drawn name.
                username = "Trial" + UnityEngine.Random.Range(100, 1000);
                UnityEngine.WWWForm loginh = new UnityEngine.WWWForm();
                loginh.AddField("ajx_user", 1);
                loginh.AddField("ajx_name", "checking#quabeTix");
                loginh.AddField("ajx_last", 0);
                loginh.AddField("ajx_zone", 0);
                loginh.AddField("rnd", 36843315);
                UnityEngine.WWW loginn = new UnityEngine.WWW(servername + "aroom.php", loginh);
                yield return loginn;
                connected = false;
                if (!string.IsNullOrEmpty(loginn.error))
                {
                    errorstring = "Error: " + loginn.error;
                    GUISettingss.disabled = false;
                    loggedin = false;
                    StartCoroutine(FadeMessage());
                    yield break;
                }
                string splitStr = loginn.text;
                splitStr = splitStr.Substring(splitStr.IndexOf("^") + 1);
                splitStr = splitStr.Substring(splitStr.IndexOf("^") + 1) + "|";
                List<string> stack = new List<string>();
                while (splitStr.Length > 1)
                {
                    stack.Add(splitStr.Substring(0, splitStr.IndexOf("*")));
                    splitStr = splitStr.Substring(splitStr.IndexOf("|") + 1);
                }
                for (int i = 0; i < stack.Count; i++)
                {
                    if (stack[i].IndexOf(username) > -1)
                        connected = true;
                }
                UnityEngine.WWW hs_out = new UnityEngine.WWW(servername + "logout.php?name=00001");
                yield return hs_out;
            }
        }
        if (connected)
        {
            errorstring = "User already connected. Please wait and try again.";
            if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.OSXDashboardPlayer)
                errorstring = "Please download the stand alone version to play online.";
            GUISettingss.disabled = false;
            loggedin = false;
            StartCoroutine(FadeMessage());
        }
        else
        {
            // Registers under status plus name, escaped for the query string.
            UnityEngine.WWW hs_get = new UnityEngine.WWW(servername + "blab.php?blab_name=" + System.Uri.EscapeDataString(status + username));
            yield return hs_get;
            if (!string.IsNullOrEmpty(hs_get.error))
            {
                errorstring = "Error: " + hs_get.error;
                GUISettingss.disabled = false;
                loggedin = false;
                StartCoroutine(FadeMessage());
            }
            else
            {
                string[] list = hs_get.text.Split(new char[]{'\n'});
                if (list.Length > 8)
                {
                    userid = list[7];
                    userid = userid.Replace("ajx_user=parseInt('", string.Empty);
                    userid = userid.Replace("');", string.Empty);
                    loggedin = true;
                    errorstring = string.Empty;
                    StartCoroutine(Beacon());
                }
                else
                {
                    errorstring = "User already connected. Please wait and try again.";
                    if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.OSXDashboardPlayer)
                        errorstring = "Please download the stand alone version to play online.";
                    GUISettingss.disabled = false;
                    loggedin = false;
                    StartCoroutine(FadeMessage());
                }
            }
            allTests = true;
        }
    }

    /// <summary>
    /// Entry point for going online. It disables the settings GUI, learns the public and local
    /// addresses, runs the connection test and waits for doneTesting. It starts Login only if the
    /// test left connectionError empty.
    /// </summary>
    public virtual IEnumerator TestAndLogin()
    {
        GUISettingss.disabled = true;
        GUIQuabetix.errorstring = "Checking network. Please wait...";
        doneTesting = false;
        allTests = false;
        UnityEngine.WWW myPubIPWWW = new UnityEngine.WWW("http://www.racing-lobby.example/RacingRoom/MyIP.php");
        yield return myPubIPWWW;
        if (!string.IsNullOrEmpty(myPubIPWWW.error))
        {
            doneTesting = false;
            errorstring = Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition("Error: ", myPubIPWWW.error), " Please check your network and try again.");
            yield return new UnityEngine.WaitForSeconds(3);
            errorstring = string.Empty;
            GUISettingss.disabled = false;
            yield break;
        }
        myPubIP = myPubIPWWW.text;
        // The IP service's reply is used as text with spaces removed; it is later sent inside
        // invitations and compared with a host's public address.
        myPubIP = myPubIP.Replace(" ", string.Empty);
        myLocIP = UnityEngine.Network.player.ipAddress;
        connectionError = string.Empty;
        StartCoroutine(MyNetworkTest());
        while (!doneTesting)
        {
            yield return null;
        }
        if (connectionError != string.Empty)
        {
            doneTesting = false;
            errorstring = Boo.Lang.Runtime.RuntimeServices.op_Addition("Error: ", connectionError);
            yield return new UnityEngine.WaitForSeconds(3);
            errorstring = string.Empty;
            GUISettingss.disabled = false;
            allTests = false;
            yield break;
        }
        else
        {
            // The three-second pause keeps any warning that MyNetworkTest placed in errorstring on
            // screen before Login starts.
            yield return new UnityEngine.WaitForSeconds(3);
            GUISettingss.disabled = false;
            StartCoroutine(Login());
            allTests = true;
            yield break;
        }
    }

    /// <summary>
    /// Timeout path for Gotoplay: it returns the player to the available state, clears every
    /// invitation and opponent field, and shows the timeout notice for three seconds.
    /// </summary>
    public virtual IEnumerator BackToList()
    {
        connectedtoserver = false;
        serverready = false;
        status = "available#";
        opponent = string.Empty;
        msgstring = string.Empty;
        hidesome = false;
        invited = string.Empty;
        invitedby = string.Empty;
        errorstring = "Connection timed out. Please try again.";
        yield return new UnityEngine.WaitForSeconds(3);
        errorstring = string.Empty;
        yield break;
    }

    /// <summary>
    /// Unity callback after Network.InitializeServer succeeds; it releases the hosting wait in
    /// Gotoplay.
    /// </summary>
    public virtual void OnServerInitialized(UnityEngine.NetworkPlayer player)
    {
        serverinitialized = true;
        if (UnityEngine.Network.useProxy)
        {
            UnityEngine.Debug.Log(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition("Successfully started server with PROXY support. We are connectable through ", player.ipAddress), ":"), player.port));
            // Recorded so Gotoplay can tell the joiner to connect to this proxy address instead of
            // a GUID.
            servermsg = Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition(player.ipAddress, ":"), player.port);
        }
    }

    /// <summary>
    /// Turns an accepted invitation into a connection. Turn 1 hosts: it starts a server and
    /// announces it through the room. Any other value joins: it waits for that announcement,
    /// connects, and then sends the buffered LoadLevel RPC. A 20-second wait for the server step
    /// and a 25-second wait for connectedtoserver each fall back to BackToList.
    /// </summary>
    public virtual IEnumerator Gotoplay(int turn)
    {
        float initTime = UnityEngine.Time.time;
        GUINavegation.gamestate = "RESTARTONLINE";
        status = "playing#";
        if (turn == 1)
        {
            server = true;
            GUISettingss.player1 = username;
            GUISettingss.player2 = opponent;
            // The proxy is used only when the network test allowed it and the GUISettingss option
            // is on; with the proxy, NAT punchthrough is turned off for the server.
            UnityEngine.Network.useProxy = (usePRX && GUISettingss.proxyUse);
            if (UnityEngine.Network.useProxy)
                UnityEngine.Network.InitializeServer(4, serverPort, false);
            else
                UnityEngine.Network.InitializeServer(4, serverPort, useNAT);
            while (!serverinitialized)
            {
                yield return null;
                if (!(UnityEngine.Time.time - initTime <= 20))
                {
                    StartCoroutine(BackToList());
                    yield break;
                }
            }
            // The announcement's first word tells the joiner how to connect, either the proxy
            // "ip:port" or this player's GUID, followed by "Server ready from host to invited".
            if (UnityEngine.Network.useProxy)
            {
                UnityEngine.Debug.Log(servermsg);
                StartCoroutine(SendMsg(servermsg + " Server ready from " + username + " to " + invited));
            }
            else
                StartCoroutine(SendMsg(UnityEngine.Network.player.guid + " Server ready from " + username + " to " + invited));
            initTime = UnityEngine.Time.time;
            while (!connectedtoserver)
            {
                yield return null;
                if (!(UnityEngine.Time.time - initTime <= 25))
                {
                    StartCoroutine(BackToList());
                    yield break;
                }
            }
        }
        else
        {
            server = false;
            GUISettingss.player2 = username;
            GUISettingss.player1 = opponent;
            // initTime is not reset here, so the 20 seconds count from the start of Gotoplay.
            while (!serverready)
            {
                yield return null;
                if (!(UnityEngine.Time.time - initTime <= 20))
                {
                    StartCoroutine(BackToList());
                    yield break;
                }
            }
            string[] hostip = null;
            // Matching public addresses means both players are behind the same router, so the
            // host's local address is tried before its public one.
            if (senderpubip == myPubIP)
            {
                useNAT = false;
                hostip = new string[]{senderlocip, senderpubip};
                UnityEngine.Debug.Log("Local network direct conection");
                UnityEngine.Network.Connect(hostip, serverPort);
            }
            else if (sendernat)
            {
                // A ':' after the first character marks the proxy "ip:port" form from
                // OnServerInitialized; anything else is a GUID handed to NAT punchthrough.
                if (serverGUID.IndexOf(":") > 0)
                {
                    string[] lines = serverGUID.Split(new char[]{':'});
                    string ipadd = lines[0];
                    int ipport = UnityScript.Lang.UnityBuiltins.parseInt(lines[1]);
                    UnityEngine.Debug.Log("Proxy connection");
                    UnityEngine.Network.Connect(ipadd, ipport);
                }
                else
                {
                    UnityEngine.Debug.Log("NAT Punchthrough connection");
                    UnityEngine.Network.Connect(serverGUID);
                }
            }
            else
            {
                // Host did not advertise NAT, so its public address is dialled directly on
                // serverPort.
                hostip = new string[]{senderpubip};
                UnityEngine.Debug.Log("Remote direct conection");
                UnityEngine.Network.Connect(hostip, serverPort);
            }
            initTime = UnityEngine.Time.time;
            while (!connectedtoserver)
            {
                yield return null;
                if (!(UnityEngine.Time.time - initTime <= 25))
                {
                    StartCoroutine(BackToList());
                    yield break;
                }
            }
            // Only the joining side starts the race, once the connection is up; AllBuffered runs
            // LoadLevel on both peers.
            GetComponent<UnityEngine.NetworkView>().RPC("LoadLevel", UnityEngine.RPCMode.AllBuffered
            , new object[]{
                GUISettingss.Game[GUISettingss.selectionGame],
                1});
        }
    }

    /// <summary>
    /// Polls the room about every two seconds plus request time. Each Beam finishes before the wait
    /// starts, so polls never overlap. The loop ends on logout or when the loaded scene is no
    /// longer Settings.
    /// </summary>
    public virtual IEnumerator Beacon()
    {
        while (loggedin && UnityEngine.Application.loadedLevelName == "Settings")
        {
                yield return StartCoroutine(Beam()); 
                yield return new UnityEngine.WaitForSeconds(2);

        }
        
        yield break;
    }

    /// <summary>
    /// One room poll. It updates lastID, rebuilds the player lists, tracks whether the invitee or
    /// opponent is still present, and applies every command line addressed to this player. A
    /// request error logs the player out locally.
    /// </summary>
    public virtual IEnumerator Beam()
    {
        UnityEngine.WWWForm blabforms = new UnityEngine.WWWForm();
        blabforms.AddField("ajx_user", userid);
        blabforms.AddField("ajx_name", status + username);
        blabforms.AddField("ajx_last", lastID);
        blabforms.AddField("ajx_zone", 0);
        blabforms.AddField("rnd", 36843314);
        UnityEngine.WWW blab = new UnityEngine.WWW(servername + "aroom.php", blabforms);
        yield return blab;
        if (!string.IsNullOrEmpty(blab.error))
        {
            errorstring = "Error: " + blab.error;
            GUISettingss.disabled = false;
            loggedin = false;
            StartCoroutine(FadeMessage());
            yield break;
        }
        // Reply layout is lastID^messages^users. Both lists get a trailing '|' so their loops can
        // always find a terminator.
        string cleanMsgstat = blab.text;
        lastID = cleanMsgstat.Substring(0, cleanMsgstat.IndexOf("^"));
        cleanMsgstat = cleanMsgstat.Substring(cleanMsgstat.IndexOf("^") + 1);
        string splitStr = cleanMsgstat.Substring(0, cleanMsgstat.IndexOf("^")) + "|";
        cleanMsgstat = cleanMsgstat.Substring(cleanMsgstat.IndexOf("^") + 1) + "|";
        List<string> currentfriend = new List<string>();
        while (cleanMsgstat.Length > 1)
        {
            string entry = cleanMsgstat.Substring(0, cleanMsgstat.IndexOf("*"));
            // Case-insensitive filter that hides the login probe name and the "quabeTix
            // controller" from the list.
            if (entry.ToLower().IndexOf("quabetix") < 0)
                currentfriend.Add(entry);
            cleanMsgstat = cleanMsgstat.Substring(cleanMsgstat.IndexOf("|") + 1);
        }
        bool notme = false;
        if (currentfriend.Count > 0)
        {
            friendslist = new string[currentfriend.Count];
            statuslist = new string[currentfriend.Count];
            for (int i = 0; i < currentfriend.Count; i++)
            {
                string currentMsgStatus = currentfriend[i];
                // "playing#Bob" splits into status "playing" and name "Bob"; Invite relies on this
                // to refuse busy players.
                statuslist[i] = currentMsgStatus.Substring(0, currentMsgStatus.IndexOf("#"));
                friendslist[i] = currentMsgStatus.Substring(currentMsgStatus.IndexOf("#") + 1);
                if (friendslist[i] == username)
                    statuslist[i] = "me";
                if (invited != string.Empty && invited == friendslist[i])
                    notme = true;
            }
        }
        // Only the invited player's presence resets the counter. Otherwise each poll adds one for
        // a pending invitation and one for an opponent, and once the counter passes 3 (the fourth
        // increment from 0) the invitation is dropped or the match is abandoned with a logout.
        if (!notme)
        {
            if (invited != string.Empty)
            {
                disconncounter = disconncounter + 1;
                if (disconncounter > 3)
                {
                    errorstring = invited + " is not online.";
                    invited = string.Empty;
                    StartCoroutine(FadeMessage());
                }
            }
            if (opponent != string.Empty)
            {
                disconncounter = disconncounter + 1;
                if (disconncounter > 3)
                {
                    errorstring = opponent + " is not online. Disconnecting...";
                    StartCoroutine(Logout());
                    opponent = string.Empty;
                    StartCoroutine(FadeMessage());
                }
            }
        }
        else
            disconncounter = 0;
        // Each message has the form name*status#sender*text|. currentMsg is the sender without its
        // status, and currentMsgHeader is the text. For "5*available#Ann*004 Invitation denied
        // from Ann to Bob|" the sender is "Ann". The rules below run in order on the same line, so
        // one that clears invited or invitedby changes which later rules apply.
        while (splitStr.Length > 1)
        {
            string currentMsgName = splitStr.Substring(0, splitStr.IndexOf("*"));
            splitStr = splitStr.Substring(splitStr.IndexOf("*") + 1);
            string currentMsg = splitStr.Substring(splitStr.IndexOf("#") + 1, splitStr.IndexOf("*") - splitStr.IndexOf("#") - 1);
            splitStr = splitStr.Substring(splitStr.IndexOf("*") + 1);
            string currentMsgHeader = splitStr.Substring(0, splitStr.IndexOf("|"));
            splitStr = splitStr.Substring(splitStr.IndexOf("|") + 1);
            string[] lineMsg = currentMsgHeader.Split(new char[]{' '});
            if (currentMsg == opponent && currentMsgHeader.IndexOf("Stop Game from " + opponent + " to " + username) > -1)
            {
                errorstring = "Game terminated by " + opponent;
                StartCoroutine(Logout());
                opponent = string.Empty;
                StartCoroutine(FadeMessage());
            }
            // Each reply line names both players in a fixed form, protocol + " Invitation
            // denied|cancelled|accepted from X to Y", and only the matching partner's lines count.
            if (invited == currentMsg && currentMsgHeader.IndexOf(protocol + " Invitation denied from " + invited + " to " + username) > -1)
            {
                errorstring = invited + " did not accept your invitation.";
                invited = string.Empty;
                StartCoroutine(FadeMessage());
            }
            if (invitedby == currentMsg && currentMsgHeader.IndexOf(protocol + " Invitation cancelled from " + invitedby + " to " + username) > -1)
            {
                errorstring = "Invitation cancelled from " + invitedby;
                invitedby = string.Empty;
                StartCoroutine(FadeMessage());
            }
            // The invitee accepted, so this player becomes host.
            if (invited == currentMsg && currentMsgHeader.IndexOf(protocol + " Invitation accepted from " + invited + " to " + username) > -1)
            {
                opponent = invited;
                msgstring = "Connecting. Please wait...";
                hidesome = true;
                StartCoroutine(Gotoplay(1));
            }
            // The player we invited also invited us to the same game. lineMsg[1] is the game index
            // from the invitation's second word.
            if (invited == currentMsg && currentMsgHeader.Substring(0, 3) == protocol && lineMsg[1] == GUISettingss.selectionGame.ToString() && currentMsgHeader.IndexOf("invitation to " + username) > -1)
            {
                errorstring = "Simultaneous invitations. Please try again.";
                invitedby = string.Empty;
                StartCoroutine(FadeMessage());
            }
            // A new invitation is taken only when no invitation is pending either way. The header
            // looks like "004 2 3 invitation to Bob withpublicip P andlocalip L natstatus N". The
            // offsets 14 and 12 are the lengths of " withpublicip " and " andlocalip ", and the
            // last 12 characters are " natstatus " plus the one-letter flag. That example yields
            // P, L and sendernat true.
            if (invited == string.Empty && invitedby == string.Empty && currentMsgHeader.Substring(0, 3) == protocol && currentMsgHeader.IndexOf("invitation to " + username) > -1)
            {
                invitedby = currentMsg;
                int _startPort = currentMsgHeader.IndexOf(" withpublicip ", 8) + 14;
                int _endPort = currentMsgHeader.IndexOf(" andlocalip ", 8);
                int _ressPort = currentMsgHeader.Length - 12;
                senderpubip = currentMsgHeader.Substring(_startPort, _endPort - _startPort);
                senderlocip = currentMsgHeader.Substring(_endPort + 12, _ressPort - (_endPort + 12));
                string _natvats = currentMsgHeader.Substring(currentMsgHeader.Length - 1, 1);
                if (_natvats == "N")
                    sendernat = true;
                else
                    sendernat = false;
                tempgame = GUISettingss.Game[UnityScript.Lang.UnityBuiltins.parseInt(lineMsg[1])];
                tempcountcourse = lineMsg[2];
                msgstring = "You have been invited to race " + tempgame + " by " + currentMsg + ".\n\nDo you want to accept this invitation?";
            }
            // Our invitee invited us to a different game, so we decline it and drop our own
            // invitation.
            if (invited == currentMsg && currentMsgHeader.Substring(0, 3) == protocol && lineMsg[1] != GUISettingss.selectionGame.ToString() && currentMsgHeader.IndexOf("invitation to " + username) > -1)
            {
                errorstring = invited + " sent you an invitation to play a different game. Please try again.";
                StartCoroutine(SendMsg(protocol + " Invitation denied from " + username + " to " + currentMsg));
                invited = string.Empty;
                StartCoroutine(FadeMessage());
            }
            // While busy with another player, any invitation from someone else is declined
            // automatically.
            if ((invited != currentMsg && invited != string.Empty) || (invitedby != currentMsg && invitedby != string.Empty))
            {
                if (currentMsgHeader.Substring(0, 3) == protocol && currentMsgHeader.IndexOf("invitation to " + username) > -1)
                    StartCoroutine(SendMsg(protocol + " Invitation denied from " + username + " to " + currentMsg));
            }
            if (currentMsgHeader.Substring(0, 3) != protocol && currentMsgHeader.IndexOf("invitation to " + username) > -1)
            {
                // The reply starts with the sender's own tag instead of ours, so the sender's side
                // recognises it.
                StartCoroutine(SendMsg(currentMsgHeader.Substring(0, 3) + " Different protocols from " + username + " to " + currentMsg));
                if (invited == string.Empty && invitedby == string.Empty)
                {
                    errorstring = currentMsg + " sent you an invitation from a different game version. Please make sure you have the latest version installed.";
                    StartCoroutine(FadeMessage());
                }
            }
            // Our invitee runs a different protocol and answered with the line built above.
            if (invited == currentMsg && currentMsgHeader.IndexOf("Different protocols from " + invited + " to " + username) > -1)
            {
                errorstring = "Game versions are incompatible. Please make sure you have the latest game version installed.";
                invited = string.Empty;
                StartCoroutine(FadeMessage());
            }
            if (currentMsg == opponent && currentMsgHeader.IndexOf("Send Message from " + opponent + " to " + username) > -1)
            {
                // The name is padded with spaces and cut to 8 characters, so "Ann" becomes "Ann"
                // plus five spaces. The message text is everything after the first ':' in the
                // line.
                GUINavegation.chatLog = GUINavegation.chatLog + "\n" + (opponent + "        ").Substring(0, 8) + ": " + currentMsgHeader.Substring(currentMsgHeader.IndexOf(":") + 1);
                GUINavegation.showchat = true;
            }
            if (currentMsg == "quabeTix controller" && currentMsgHeader.IndexOf("Unallowed game version " + username) > -1)
            {
                errorstring = "You are now disconnected from the game server - Error 401";
                invited = string.Empty;
                invitedby = string.Empty;
                StartCoroutine(FadeMessage());
                StartCoroutine(Logout());
                opponent = string.Empty;
            }
            // The first word of the host's line becomes serverGUID, which Gotoplay reads on the
            // joining side.
            if (invitedby == currentMsg && currentMsgHeader.IndexOf("Server ready from " + invitedby + " to " + username) > -1)
            {
                serverGUID = lineMsg[0];
                UnityEngine.Debug.Log("Server Ready " + serverGUID);
                serverready = true;
            }
        }
    }

    /// <summary>
    /// Sends an invitation to the selected list entry unless it is the player's own name or a
    /// player whose status is "playing".
    /// </summary>
    public virtual void Invite()
    {
        errorstring = string.Empty;
        if (friendslist[selectfriend] == username || statuslist[selectfriend] == "playing")
        {
            if (friendslist[selectfriend] == username)
                errorstring = "Please invite another player";
            if (statuslist[selectfriend] == "playing")
                errorstring = "Please invite another player";
            StartCoroutine(FadeMessage());
        }
        else
        {
            string tempNAT = "D";
            if (useNAT)
                tempNAT = "N";
            // Builds protocol, game index, course count, " invitation to " name, then the public
            // address, local address and 'N' or 'D' NAT flag, exactly as Beam parses it on the
            // receiving side.
            StartCoroutine(SendMsg(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition(protocol, " "), GUISettingss.selectionGame), " "), GUISettingss.countercourse), " invitation to "), friendslist[selectfriend]), " withpublicip "), myPubIP), " andlocalip "), myLocIP), " natstatus "), tempNAT)));
            invited = friendslist[selectfriend];
            msgstring = Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition("Waiting for a response from ", invited), ".");
        }
    }

    /// <summary>
    /// Posts one chat line with the same identity fields as a poll plus the text in ajx_line. Only
    /// errors are handled; the reply body is not read.
    /// </summary>
    public virtual IEnumerator SendMsg(string msg)
    {
        UnityEngine.WWWForm sendFroms = new UnityEngine.WWWForm();
        sendFroms.AddField("ajx_user", userid);
        sendFroms.AddField("ajx_name", status + username);
        sendFroms.AddField("ajx_last", lastID);
        sendFroms.AddField("ajx_zone", 0);
        sendFroms.AddField("rnd", 36843314);
        sendFroms.AddField("ajx_line", msg);
        sendFroms.AddField("ajx_lbiu", "000");
        sendFroms.AddField("ajx_lclr", 0);
        UnityEngine.WWW send_post = new UnityEngine.WWW(servername + "aroom.php", sendFroms);
        yield return send_post;
        if (!string.IsNullOrEmpty(send_post.error))
        {
            errorstring = "Error: " + send_post.error;
            StartCoroutine(FadeMessage());
        }
    }

    /// <summary>
    /// Leaves the room by userid, then resets the session and invitation fields even when the
    /// request fails.
    /// </summary>
    public virtual IEnumerator Logout()
    {
        UnityEngine.WWW hs_out = new UnityEngine.WWW(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition(servername, "logout.php?name="), userid));
        yield return hs_out;
        if (!(string.IsNullOrEmpty(hs_out.error)))
        {
            UnityEngine.MonoBehaviour.print(Boo.Lang.Runtime.RuntimeServices.op_Addition("Error: ", hs_out.error));
        }
        GUISettingss.disabled = false;
        loggedin = false;
        hidesome = false;
        invited = string.Empty;
        invitedby = string.Empty;
        opponent = string.Empty;
        yield break;
    }

    /// <summary>
    /// Clears errorstring after three seconds, including any newer text set in the meantime.
    /// </summary>
    public virtual IEnumerator FadeMessage()
    {
        yield return new UnityEngine.WaitForSeconds(3);
        errorstring = string.Empty;
        yield break;
    }

    /// <summary>
    /// Decides whether hosting should use NAT punchthrough or a proxy by running Unity's connection
    /// tester. Error sets connectionError, which makes TestAndLogin stop. PublicIPPortBlocked hands
    /// off to PublicIPTest, which sets doneTesting in its place.
    /// </summary>
    public virtual IEnumerator MyNetworkTest()
    {
        usePRX = false;
        if (UnityEngine.Network.HavePublicAddress())
        {
            useNAT = false;
            UnityEngine.Debug.Log("This machine has a public IP address");
        }
        else
        {
            UnityEngine.Debug.Log("This machine has a private IP address");
            useNAT = true;
        }
        // Passing true forces a new test; later calls without the argument poll its result once
        // per frame until it leaves Undetermined.
        UnityEngine.ConnectionTesterStatus natCapable = UnityEngine.Network.TestConnection(true);
        while (natCapable == UnityEngine.ConnectionTesterStatus.Undetermined)
        {
            natCapable = UnityEngine.Network.TestConnection();
            yield return null;
        }
        bool hastoreturn = false;
        switch (natCapable)
        {
            case UnityEngine.ConnectionTesterStatus.Error:
                connectionError = "Problem determining NAT capabilities. Please try again.";
                break;
            // Limited punchthrough also allows proxy hosting; GUISettingss.activateProxyUse is
            // switched on with it.
            case UnityEngine.ConnectionTesterStatus.LimitedNATPunchthroughPortRestricted:
                errorstring = "Some of your invitations will not work, but you can be invited. If you experience difficulties when playing, please enable port forwarding on your router/modem (port " + serverPort + ") to your computer.";
                usePRX = true;
                GUISettingss.activateProxyUse = true;
                useNAT = true;
                break;
            case UnityEngine.ConnectionTesterStatus.LimitedNATPunchthroughSymmetric:
                errorstring = "If you experience difficulties when playing, please enable port forwarding on your router/modem (port " + serverPort + ") to your computer.";
                usePRX = true;
                GUISettingss.activateProxyUse = true;
                useNAT = true;
                break;
            case UnityEngine.ConnectionTesterStatus.NATpunchthroughFullCone:
                useNAT = true;
                break;
            case UnityEngine.ConnectionTesterStatus.NATpunchthroughAddressRestrictedCone:
                useNAT = true;
                break;
            case UnityEngine.ConnectionTesterStatus.PublicIPIsConnectable:
                useNAT = false;
                break;
            case UnityEngine.ConnectionTesterStatus.PublicIPPortBlocked:
            {
                useNAT = false;
                StartCoroutine(PublicIPTest());
                hastoreturn = true;
                break;
            }
            case UnityEngine.ConnectionTesterStatus.PublicIPNoServerStarted:
                useNAT = false;
                break;
        }
        UnityEngine.Debug.Log("Conneciton test result: " + natCapable.ToString());
        // Leaving without setting doneTesting keeps TestAndLogin waiting until PublicIPTest
        // finishes.
        if (hastoreturn)
            yield break;
        doneTesting = true;
    }

    /// <summary>
    /// Second test for a public address whose port is blocked, run through TestConnectionNAT and
    /// polled each frame. Here a blocked port or an unstarted server sets connectionError, which
    /// aborts login. The other outcomes mirror MyNetworkTest. It always ends by setting
    /// doneTesting.
    /// </summary>
    public virtual IEnumerator PublicIPTest()
    {
        UnityEngine.Debug.Log("Testing if firewall can be circumnvented.");
        UnityEngine.ConnectionTesterStatus natCapableP = UnityEngine.Network.TestConnectionNAT();
        while (natCapableP == UnityEngine.ConnectionTesterStatus.Undetermined)
        {
            natCapableP = UnityEngine.Network.TestConnection();
            yield return null;
        }
        switch (natCapableP)
        {
            case UnityEngine.ConnectionTesterStatus.Error:
                connectionError = "Problem determining NAT capabilities. Please try again.";
                break;
            case UnityEngine.ConnectionTesterStatus.LimitedNATPunchthroughPortRestricted:
                errorstring = "If you experience difficulties when playing, please enable port forwarding on your router/modem (port " + serverPort + ") to your computer.";
                useNAT = true;
                usePRX = true;
                GUISettingss.activateProxyUse = true;
                break;
            case UnityEngine.ConnectionTesterStatus.LimitedNATPunchthroughSymmetric:
                errorstring = "If you experience difficulties when playing, please enable port forwarding on your router/modem (port " + serverPort + ") to your computer.";
                useNAT = true;
                usePRX = true;
                GUISettingss.activateProxyUse = true;
                break;
            case UnityEngine.ConnectionTesterStatus.NATpunchthroughFullCone:
                useNAT = true;
                break;
            case UnityEngine.ConnectionTesterStatus.NATpunchthroughAddressRestrictedCone:
                useNAT = true;
                break;
            case UnityEngine.ConnectionTesterStatus.PublicIPIsConnectable:
                useNAT = false;
                break;
            case UnityEngine.ConnectionTesterStatus.PublicIPPortBlocked:
                connectionError = "Non-connectable public IP address. Please unblock port " + serverPort + " on your router/firewall.";
                useNAT = false;
                break;
            case UnityEngine.ConnectionTesterStatus.PublicIPNoServerStarted:
                connectionError = "Local server not initialized. Servers may be down, please try again later.";
                useNAT = false;
                break;
        }
        UnityEngine.Debug.Log("Conneciton test result: " + natCapableP.ToString());
        doneTesting = true;
    }

    /// <summary>
    /// Unity callbacks for master server and connection failures; they only log. A failed join is
    /// then handled by Gotoplay's 25-second timeout.
    /// </summary>
    public virtual void OnFailedToConnectToMasterServer(UnityEngine.NetworkConnectionError info)
    {
        UnityEngine.Debug.Log(info);
    }

    public virtual void OnFailedToConnect(UnityEngine.NetworkConnectionError info)
    {
        UnityEngine.Debug.Log(info);
    }
}
