/*
 * Drives the About screen, which shows the licence state and lets the player buy, verify and
 * unlock the game. Start downloads a flag that decides whether BuyNow uses PayPal Express
 * Checkout. With Express Checkout, DelayedVerification polls VerifyXCPurchase until the payment is
 * confirmed, then copies the payer address into the email field and runs VerifyPurchase, which
 * asks a server for the key code. OnGUI draws the fields and buttons each frame. Unlock checks the
 * typed key against generatePassword results for three licence kinds and starts checkRegister,
 * which binds the key to this machine and sets the static unlocked, koins and expiration fields
 * that the rest of the game reads.
 */
using UnityEngine;
using System.Collections;
using System;

[System.Serializable]
public partial class GUIAbout : MonoBehaviour {
   /// <summary>
   /// Set true by checkRegister for single-game and subscription keys, and cleared by Command-L in
   /// Update. When true, OnGUI draws the thank-you layout instead of the form.
   /// </summary>
   [System.NonSerialized]
   public static bool unlocked;
   [System.NonSerialized]
   public static bool macappstore;
   [System.NonSerialized]
   public static string AsciiChars = @"                                 ! #$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[ ]^_`abcdefghijklmnopqrstuvwxyz{|}~ ";
   /// <summary>
   /// Bound to the Email text field, so every edit shows up in the next Update. VerifyPurchase and
   /// checkRegister read it.
   /// </summary>
   string emailString= string.Empty;
   /// <summary>
   /// Bound to the Key Code text field. VerifyPurchase fills it when the server confirms a
   /// purchase.
   /// </summary>
   string keycodeString = string.Empty;
   /// <summary>
   /// Single status line. While it is non-empty it replaces the block of link buttons at the bottom
   /// of the screen, and clearing it brings them back.
   /// </summary>
   string messageString = string.Empty;
   public GUIStyle CustomTextBox  ;
   public GUIStyle CustomText  ;
   public GUIStyle TitleText  ;
   public Texture2D Title;
   public MovieTexture VideoLogo;
   /// <summary>
   /// Set only when Unlock is pressed, and sent as the OS field by the three registration
   /// coroutines. It keeps its last value, or null, on platforms the chain in OnGUI does not list.
   /// </summary>
   [System.NonSerialized]
   public static string theplatform;
   /// <summary>
   /// Endpoint that checkRegister queries for keys matching neither the subscription nor the
   /// pay-per-play password.
   /// </summary>
   [System.NonSerialized]
   public static string themaddress = "https://www.quabetix.example/pppelmfhustyeurmnv/SQLCheck.php";
   [System.NonSerialized]
   public static string thepaddress = "https://www.quabetix.example/pppelmfhustyeurmnv/PPPCheck.php";
   [System.NonSerialized]
   public static string theppaddress = "https://www.quabetix.example/pppelmfhustyeurmnv/PPPSubs.php";
   [System.NonSerialized]
   public static string thesaddress = "https://www.quabetix.example/pppelmfhustyeurmnv/MSSCheck.php";
   /// <summary>
   /// Filled by getMacAddress just before checkRegister starts. Server replies are compared with it
   /// to tell "bound to this machine" from "bound elsewhere".
   /// </summary>
   [System.NonSerialized]
   public static string themacaddress;
   /// <summary>
   /// Coin count taken from the pay-per-play reply. Any value above zero shows the licensed layout
   /// even when unlocked is false.
   /// </summary>
   [System.NonSerialized]
   public static int koins;
   [System.NonSerialized]
   public static bool coincharged;
   /// <summary>
   /// Expiry text taken from the subscription reply. While it is non-empty, the title and version
   /// labels are hidden.
   /// </summary>
   [System.NonSerialized]
   public static string expiration = string.Empty;
   string theabouttext;
   /// <summary>
   /// Vertical offset subtracted from the about text's y position: 0 licensed, 10 lite, 30 form.
   /// </summary>
   int textposition;
   /// <summary>
   /// Reply of the last server request, shared between checkRegister and the registration
   /// coroutines. Null means no answer yet, "Error" a network failure, empty an unknown key,
   /// "Unassigned" a key not yet bound, and anything else the address of the machine it is bound
   /// to.
   /// </summary>
   string theresult = null;
   [System.NonSerialized]
   public static string datesaddress = "https://www.quabetix.example/pppelmfhustyeurmnv/SQLCheckDates.php";
   public GUISkin skinrest;
   /// <summary>
   /// One API object is reused across BuyNow, VerifyXCPurchase and DelayedVerification. Its Address
   /// is filled by GetShippingDetails and later becomes the email.
   /// </summary>
   private PayPalLibrary.PayPalAPICaller PayPalAPI;
   private string buyURL;
   /// <summary>
   /// Email plus key code from the previous Update, used to notice the frame in which both fields
   /// become empty.
   /// </summary>
   private string prevCredentials = string.Empty;
   private bool useXC;
   private bool XCstarted;
   private bool showXCVerify;
   private bool showRegVerify;
   /// <summary>
   /// Persisted under "VT" so the VerifyPurchase limit also holds across restarts.
   /// </summary>
   private int verifyTries;
   private bool XCverified;
   /// <summary>
   /// Each field narrows from 480 to 350 while a button sits beside it.
   /// </summary>
   private int emailFieldWidth = 480;
   private int keycodeFieldWidth = 480;
   private bool appFocus;
   private bool showCancel;
   
   /// <summary>
   /// Coroutine. It restores the verification count, prepares the PayPal caller and downloads a
   /// text flag. Only an exact reply of "true" turns on Express Checkout. A download error or any
   /// other text leaves useXC at false.
   /// </summary>
   public virtual IEnumerator Start ()
   {
      verifyTries = PlayerPrefs.GetInt( "VT", 0);
      PayPalAPI = new PayPalLibrary.PayPalAPICaller( );
      PayPalAPI.ReturnMessage = string.Empty;
      PayPalAPI.Sandbox = false;
      PayPalAPI.SetCredentials( "YOUR_PAYPAL_API_USERNAME", "YOUR_PAYPAL_API_PASSWORD", "YOUR_PAYPAL_API_SIGNATURE" );
      WWW urlUseXC = new WWW( "http://www.quabetix.example/Payment/UseExpressCheckout.txt" );
      yield return urlUseXC;
      if( !String.IsNullOrEmpty( urlUseXC.error ) )
         useXC = false;
      else if( urlUseXC.text == "true" )
         useXC = true;
      // Linux builds always use the hosted button page, even when the flag says true.
      if( Application.platform == RuntimePlatform.LinuxPlayer )
         useXC = false;
   }

   /// <summary>
   /// With Express Checkout, this clears both fields, shows the wait message and yields one frame
   /// so OnGUI draws the message before ExpressCheckout runs. On success, ReturnMessage holds the
   /// checkout URL and "&amp;useraction=commit" is appended to it. On failure or an exception, the
   /// message shows for two real seconds, the hosted button page opens instead, and Express
   /// Checkout is switched off for the rest of the session.
   /// </summary>
   public virtual IEnumerator BuyNow ()
   {
      if( useXC )
      {
         XCstarted = true;
         emailString = string.Empty;
         keycodeString = string.Empty;
         XCverified = false;
         messageString = "Please return to the game after your purchase.\nDo not quit the game nor leave the About tab during this process.";
         yield return null;
         PayPalAPI.ReturnMessage = string.Empty;
         bool success;
         try 
         {
            success = PayPalAPI.ExpressCheckout( "http://www.quabetix.example/ThankYou/XCthankyou.php", "http://www.quabetix.example/ThankYou/cancel.html",
                                                 "Island Racer Game", "4.95", "USD", true );
         }
         catch( Exception e )
         {
            Debug.Log( e );
            success = false;
            messageString = "Connectivity error. Please check your network and try again.";
         }
         if( success )
            buyURL = PayPalAPI.ReturnMessage + "&useraction=commit";
         else
         {
            // WaitForSeconds counts scaled time, so multiplying by timeScale keeps the real delay
            // at 2 s. For example, at timeScale 0.5 it waits 1 scaled second, which is 2 real
            // seconds.
            yield return new WaitForSeconds( 2 * Time.timeScale );
            messageString = string.Empty;
            buyURL = "https://www.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id=YOUR_HOSTED_BUTTON_ID";
            useXC = false;
            XCstarted = false;
         }
      }
      else
         buyURL = "https://www.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id=YOUR_HOSTED_BUTTON_ID";
      // Linux opens the page through xdg-open in a shell instead of Application.OpenURL.
      if( Application.platform == RuntimePlatform.LinuxPlayer )
         Boo.Lang.Builtins.shell( "xdg-open", buyURL );
      else
         Application.OpenURL( buyURL );
      // Checking useXC again means a failed checkout, which cleared it, starts no polling.
      if( useXC )
         StartCoroutine( DelayedVerification( ) );
   }

   /// <summary>
   /// Read by DelayedVerification to tell whether the player has come back to the game.
   /// </summary>
   public virtual void OnApplicationFocus( bool focus ) {
      appFocus = focus;
   }

   /// <summary>
   /// Waits 8 s, then calls VerifyXCPurchase every 2 s until XCverified is set, with no limit on
   /// attempts. Each unverified round while the game has focus shows the incomplete-purchase
   /// message and the Cancel button. After confirmation it waits another 8 s, copies the payer
   /// address into the email field and runs VerifyPurchase.
   /// </summary>
   public virtual IEnumerator DelayedVerification ()
   {
      yield return new WaitForSeconds( 8 * Time.timeScale );
      while( !XCverified )
      {
         yield return new WaitForSeconds( 2 * Time.timeScale );
         VerifyXCPurchase( );
         if( appFocus )
         {
            messageString = "The license purchase has not been finished.\nPlease complete your purchase and return to the game.";
            showCancel = true;
         }
      }
      if( XCverified )
      {
         messageString = "Thank you for your purchase. Verifying your email address...\nIt may be necessary to wait a few seconds and verify it again.";
         yield return new WaitForSeconds( 8 * Time.timeScale );
         emailString = PayPalAPI.Address;
         StartCoroutine( VerifyPurchase( ) );
         showRegVerify = true;
      }
   }

   /// <summary>
   /// Polled by DelayedVerification. It returns without change while GetShippingDetails fails or
   /// reports no address, meaning the payer has not yet approved. Once ConfirmPayment succeeds for
   /// the same amount and currency, the three flags stop the polling loop and re-enable the Buy Now
   /// area. A failed confirmation only clears the email field.
   /// </summary>
   public virtual void VerifyXCPurchase ()
   {
      PayPalAPI.ReturnMessage = string.Empty;
      if( PayPalAPI.GetShippingDetails( ) )
      {
         if( String.IsNullOrEmpty( PayPalAPI.Address ) )
            return;
         PayPalAPI.ReturnMessage = string.Empty;
         if( PayPalAPI.ConfirmPayment( "4.95", "USD" ) )
         {
            showXCVerify = false;
            XCstarted = false;
            XCverified = true;
         }
         else
            emailString = string.Empty;
      }
   }

   /// <summary>
   /// Refuses once verifyTries exceeds 9. Starting from 0, calls one to ten run and the eleventh
   /// stops here, so ten attempts are allowed in total. The server gets the email and an MD5 of the
   /// email plus a salt, and it answers with an error text or with "Verified." followed by the MD5
   /// of the expected key.
   /// </summary>
   public virtual IEnumerator VerifyPurchase ()
   {
      if( verifyTries > 9 )
      {
         messageString = "Too many verification attempts.\nPlease enter your key code manually.";
         yield break;
      }
      // Appends only when a message is already showing, such as the thank-you text set by
      // DelayedVerification.
      if( messageString != string.Empty )
         messageString += "\nVerifying the email address...";
      verifyTries += 1;
      // Wraps back to 1 if the increment overflows int.MaxValue into negative values.
      if( verifyTries < 0 )
         verifyTries = 1;
      PlayerPrefs.SetInt( "VT", verifyTries );
      WWWForm myform = new WWWForm(  );
      myform.AddField( "id", "null" );
      myform.AddField( "Game", "Island Racer" );
      myform.AddField( "Email", emailString );
      myform.AddField( "Hash", Md5.Md5Sum( emailString + "YOUR_HASH_SALT" ) );
      WWW check_post = new WWW( datesaddress, myform );
      yield return check_post;
      if( !String.IsNullOrEmpty( check_post.error ) )
         messageString = "You need to be connected to the Internet to verify your purchase.";
      else if( check_post.text.Contains( "Error." ) )
      {
         // Drops the first seven characters, the "Error." marker and one separator, leaving the
         // server's own message text.
         messageString = check_post.text.Substring( 7 );
         // A PayPal address is present only in the Express Checkout flow. There, "no purchase"
         // usually means the server has not recorded the payment yet, so the attempt is given
         // back.
         if( messageString.Contains( "There is no purchase from this email address" ) && !String.IsNullOrEmpty( PayPalAPI.Address ) )
         {
            messageString = "Verification was too early.\nPlease wait a few seconds and click the Verify button again.";
            verifyTries--;
         }
      }
      else if( check_post.text.Contains( "Verified." ) )
      {
         // The server sends only a hash, and the key itself is rebuilt locally. Substring(10)
         // skips "Verified." and one separator before the hash is compared.
         string keytemp = generatePassword( emailString, "Island" );
         if( check_post.text.Substring( 10 ) == Md5.Md5Sum( keytemp ) )
         {
            keycodeString = keytemp;
            messageString = "Thank you for your purchase.\nPlease press the Unlock button.";
         }
         else
            messageString = "There was an error verifying your purchase.\nPlease enter your key code manually. Error 001.";
      }
      else
         messageString = "There was an error verifying your purchase.\nPlease enter your key code manually. Error 002.";
   }

   /// <summary>
   /// Command-L (left or right) clears both unlocked and koins for this session. It leaves the
   /// saved PlayerPrefs values alone.
   /// </summary>
   public virtual void Update ()
   {
      if( Input.GetKeyDown( "l" ) )
         if( Input.GetKey( "left cmd" ) || Input.GetKey( "right cmd" ) )
         {
            unlocked = false;
            koins = 0;
         }
      // Fires only on the frame where fields that held text both become empty. It then clears the
      // status line and hides Verify, except during Express Checkout.
      if( prevCredentials != string.Empty && emailString + keycodeString == string.Empty && !XCstarted )
      {
         messageString = string.Empty;
         if( showRegVerify )
            showRegVerify = false;
      }
      // Verify appears once the email looks plausible: at least 7 characters, containing '@' and
      // '.', with no key code and no checkout running.
      if( !showRegVerify && emailString.Length > 6 && emailString.Contains( "@" ) && emailString.Contains( "." ) && keycodeString == string.Empty && !XCstarted )
         showRegVerify = true;
      // Stored after the checks so the next frame compares against this frame's values.
      prevCredentials = emailString + keycodeString;
   }

   /// <summary>
   /// Runs every frame and redraws the whole screen from the fields. Three layouts follow: licensed
   /// (unlocked or coins), lite, and the purchase form. After them come the title, the about text,
   /// and either the status message or the link buttons.
   /// </summary>
   void OnGUI ()
   {
      int screenWidth, screenHeight;
      // On narrow windows the GUI is scaled uniformly so the layout still fits the limit width.
      // For example, if the limit were 1024 and the window 800x600, the scale would be 0.78 and
      // the layout would be computed for 1024x768.
      if( Screen.width < GUISettingss.widthLimit )
      {
         // A 0 degree rotation is the identity, so only the scale takes effect.
         GUI.matrix = Matrix4x4.TRS( Vector3.zero, Quaternion.AngleAxis( 0 , new Vector3(0, 1, 0)), new Vector3(1.0f * Screen.width / GUISettingss.widthLimit,
                                                 1.0f * Screen.width / GUISettingss.widthLimit, 1 ) );
         screenWidth = GUISettingss.widthLimit;
         screenHeight = GUISettingss.widthLimit * Screen.height / Screen.width;
      }
      else
      {
         screenWidth = Screen.width;
         screenHeight = Screen.height;
      }
	  GUI.skin = skinrest;
      if( unlocked || koins > 0 )
      {
         GUI.Box( new Rect(screenWidth / 2 - 160, screenHeight / 2 - 220, 320, 240), VideoLogo);
         VideoLogo.loop = true;
         VideoLogo.Play();         
         textposition = 0;
         // The coin and expiry labels are drawn only when the camera aspect is below 2.
         if( Camera.main.aspect < 2.0f )
         {
            if( koins > 0 )
               GUI.Label( new Rect( screenWidth / 2 - 200, 80, 400, 50 ), koins + " Game Coins", TitleText );
            // Expiry is shown only for subscriptions, which leave koins at zero.
            if( koins == 0 && unlocked && expiration != string.Empty )
               GUI.Label( new Rect( screenWidth / 2 - 300, 80, 600, 50 ), "Subscription expires on " + expiration, TitleText );
         }
         theabouttext = "Thank you for supporting our developing efforts.";
      }
      else if( GUISettingss.lite )
      {
         GUI.Box( new Rect(screenWidth/2 - 160, screenHeight/2 - 220, 320, 240), VideoLogo);
         VideoLogo.loop = true;
         VideoLogo.Play();
         textposition = 10;
         theabouttext = "If you enjoy this Lite version, please support our efforts by purchasing the full version.";
         if( GUI.Button( new Rect( screenWidth / 2 + 120, screenHeight / 2 - 30, 120, 60 ), "Buy Now" ) )
            Application.OpenURL( "http://itunes.apple.com/app/island-racer/idYOUR_APP_ID?mt=12" );
      }
      else
      {
         GUI.Label( new Rect( screenWidth / 2 - 240, screenHeight / 2 - 250, 140, 60 ), "Email", CustomText );
         // Names the fields so keyboard focus can be set or queried by name.
         GUI.SetNextControlName( "email" );
         emailString = GUI.TextField( new Rect( screenWidth / 2 - 240, screenHeight / 2 - 220, emailFieldWidth, 60 ), emailString );
         GUI.Label( new Rect( screenWidth / 2 - 240, screenHeight / 2 - 150, 180, 60 ), "Key Code", CustomText );
         GUI.SetNextControlName( "keycode" );
         keycodeString = GUI.TextField( new Rect( screenWidth / 2 - 240, screenHeight / 2 - 120, keycodeFieldWidth, 60 ), keycodeString );
         if( showRegVerify )
         {
            emailFieldWidth = 350;
            if( GUI.Button( new Rect( screenWidth / 2 + 120, screenHeight / 2 - 220, 120, 60 ), "Verify" ) )
            {
               // Uses a looser test than Update: 7 or more characters and an '@', with no '.'
               // needed.
               if( emailString == string.Empty || emailString.Length < 7 || !emailString.Contains( "@" ) )
                  messageString = "Please enter a valid email address and verify it again.";
               else
                  StartCoroutine( VerifyPurchase( ) );
            }
         }
         else
            emailFieldWidth = 480;
         // Unlock appears only when both fields have text.
         if( emailString != string.Empty && keycodeString != string.Empty )
         {
            keycodeFieldWidth = 350;
            if( GUI.Button( new Rect( screenWidth / 2 + 120, screenHeight / 2 - 120, 120, 60 ), "Unlock" ) )
            {
               messageString = string.Empty;
               // Removes pasted spaces and newlines from both fields before validating. Trim also
               // drops tabs and other whitespace at the ends.
               emailString = emailString.Trim( );
               emailString = emailString.Replace( " ", string.Empty );
               emailString = emailString.Replace( "\n", string.Empty );
               keycodeString = keycodeString.Trim( );
               keycodeString = keycodeString.Replace( " ", string.Empty );
               keycodeString = keycodeString.Replace( "\n", string.Empty );
               // A key shorter than 30 characters is rejected before any password is generated.
               if( emailString.Length < 7 || !emailString.Contains( "@" ) || keycodeString.Length < 30 )
                  messageString = "Please fill in each field with a valid email address and key code.";
               else
               {
                  if( Application.platform == RuntimePlatform.OSXEditor )
                     theplatform = "Mac OS X - Editor";
                  if( Application.platform == RuntimePlatform.OSXWebPlayer )
                     theplatform = "Mac OS X - Web";
                  if( Application.platform == RuntimePlatform.OSXPlayer )
                     theplatform = "Mac OS X";
                  if( Application.platform == RuntimePlatform.OSXDashboardPlayer )
                     theplatform = "Mac OS X - Widget";
                  if( Application.platform == RuntimePlatform.WindowsPlayer )
                     theplatform = "Windows";
                  if( Application.platform == RuntimePlatform.LinuxPlayer )
                     theplatform = "Linux";
                  if( Application.platform == RuntimePlatform.WindowsWebPlayer )
                     theplatform = "Windows - Web";
                  // One candidate key is built from the email for each licence kind. The typed key
                  // must equal one of them exactly, so case and every character count.
                  string subspass = generatePassword( emailString, "Subscription" );
                  string islandpass = generatePassword( emailString, "Island" );
                  string pppass = generatePassword( emailString, "PayPerPlay" );

                  if( islandpass != keycodeString && pppass != keycodeString && subspass != keycodeString )
                  {
                     messageString = "Invalid Email or Key Code. Fields are case sensitive.\nPlease try copying (Ctrl-C / Command-C) from the conformation\n"
                                     + "message, and pasting (Ctrl-V / Command-V) each field at a time.";
                     unlocked = false;
                  }
                  else
                  {
                     // The MAC address is read first because checkRegister compares server replies
                     // with it.
                     themacaddress = getMacAddress( );
                     StartCoroutine( checkRegister( ) );
                  }
               }
            }
         }
         else
            keycodeFieldWidth = 480;
         textposition = 30;
         theabouttext = "If you enjoy this game and want to unlock the unlimited version, please purchase a license.";
         // Cancel replaces Buy Now once polling has shown the incomplete-purchase message, and it
         // reloads the About scene.
         if( showCancel )
         {
            if( GUI.Button( new Rect( screenWidth / 2 + 120, screenHeight / 2 - 30, 120, 60 ), "Cancel" ) )
               Application.LoadLevel( "About" );
         }
         else if( !XCverified )
         {
            // Buy Now is greyed out while a checkout is running. GUI.enabled is restored right
            // after so later controls stay active.
            GUI.enabled = !XCstarted;
            if( GUI.Button( new Rect( screenWidth / 2 + 120, screenHeight / 2 - 30, 120, 60 ), "Buy Now" ) )
               StartCoroutine( BuyNow( ) );
            GUI.enabled = true;
         }
      }
      // The title and version appear only for an unlicensed player with no status message, and
      // only on narrower aspect ratios.
      if( expiration == string.Empty && koins < 1 && messageString == string.Empty )
      {
         if( Camera.main.aspect < 1.9f )
         {
            if( GUISettingss.lite )
               GUI.Label( new Rect( screenWidth / 2 - 100, 80, 200, 40 ), "Island Racer Lite", TitleText );
            else
               GUI.Label( new Rect( screenWidth / 2 - 100, 80, 200, 40 ), "Island Racer", TitleText );
         }
         if( Camera.main.aspect < 1.8f )
            GUI.Label( new Rect( screenWidth/2-50, 110, 200, 40 ), "Version " + PlayIntroSound.gameversion, CustomText );
      }
      // The about text is hidden while Cancel is offered and after an Express Checkout purchase is
      // verified.
      if( !showCancel && !XCverified )
         GUI.Label( new Rect( screenWidth/2 - 240, screenHeight/2 - 0 - textposition, 340, 300 ), theabouttext, CustomText );
      if( messageString != string.Empty )
         GUI.Label( new Rect( screenWidth / 2 - 400, screenHeight / 2 + 100, 800, 60 ), messageString, TitleText );
      else
      {
         GUI.Label( new Rect( screenWidth/2 - 240, screenHeight/2 + 60, 340, 40 ), "Send us your feedback or comments to info@quabetix.example.", CustomText );
         if( GUI.Button( new Rect( screenWidth/2 + 120, screenHeight/2 + 40, 120, 60 ), "Email" ) )
            if( Application.platform == RuntimePlatform.LinuxPlayer )
               Boo.Lang.Builtins.shell( "xdg-open", "mailto:info@quabetix.example?subject=IslandRacer" );
            else
               Application.OpenURL( "mailto:info@quabetix.example?subject=IslandRacer" );
         GUI.Label( new Rect( screenWidth/2 - 240, screenHeight/2 + 130, 340, 40 ), "Find more games and information about us at www.quabetix.example.", CustomText );
         if( GUI.Button( new Rect( screenWidth/2 + 120, screenHeight/2 + 110, 120, 60 ), "Website" ) )
            if( Application.platform == RuntimePlatform.LinuxPlayer )
               Boo.Lang.Builtins.shell( "xdg-open", "http://www.quabetix.example/" );
            else
               Application.OpenURL( "http://www.quabetix.example/" );   
         GUI.Label( new Rect( screenWidth/2 - 240, screenHeight/2 + 200, 340, 40), "Read the Software License Agreement.", CustomText );
         if( GUI.Button( new Rect( screenWidth/2 + 120, screenHeight/2 + 180, 120, 60 ), "SLA" ) )
            if( Application.platform == RuntimePlatform.LinuxPlayer )
               Boo.Lang.Builtins.shell( "xdg-open", "http://www.quabetix.example/License/License.html" );
            else
               Application.OpenURL( "http://www.quabetix.example/License/License.html" );
         // The Support and Blog rows appear only below aspect 2.0 and 1.65, so wider screens show
         // fewer rows.
         if( Camera.main.aspect < 2.0f )
         {
            GUI.Label( new Rect( screenWidth / 2 - 240, screenHeight/2+270, 340, 40 ), "Know how to get product support.", CustomText );
            if( GUI.Button( new Rect( screenWidth / 2 + 120, screenHeight / 2 + 250, 120, 60 ), "Support" ) )
               if( Application.platform == RuntimePlatform.LinuxPlayer )
                  Boo.Lang.Builtins.shell( "xdg-open", "http://www.quabetix.example/Support/index.html" );
               else
                  Application.OpenURL( "http://www.quabetix.example/Support/index.html" );
         }
         if( Camera.main.aspect < 1.65f )
         {
            GUI.Label( new Rect( screenWidth / 2 - 240, screenHeight/2+340, 340, 20 ), "Check out what's new in this version.", CustomText );
            if( GUI.Button( new Rect( screenWidth / 2 + 120, screenHeight / 2 + 320, 120, 60 ), "Blog" ) )
               if( Application.platform == RuntimePlatform.LinuxPlayer )
                  Boo.Lang.Builtins.shell( "xdg-open", "http://www.quabetix.example/Blog/index.html" );
               else
                  Application.OpenURL( "http://www.quabetix.example/Blog/index.html" );
         }
      }
   }

   /// <summary>
   /// Posts the key, OS and MAC address to bind a single-game key to this machine. It stores the
   /// raw reply in theresult, or "Error" when the request fails.
   /// </summary>
   public virtual IEnumerator gameRegistration ()
   {
      WWWForm myform = new WWWForm(  );
      myform.AddField( "id", "null" );
      myform.AddField( "Game", "Island Racer" );
      myform.AddField( "OS", theplatform );
      myform.AddField( "Key", keycodeString );
      myform.AddField( "MAC", themacaddress );
      WWW registration_post = new WWW( "http://www.quabetix.example/pppelmfhustyeurmnv/SQLMod.php", myform );
      yield return registration_post;
      if(!String.IsNullOrEmpty(registration_post.error)){
         messageString = "You need to be connected to the Internet to register your Game.";
         theresult = "Error";
      }
      else
         theresult = registration_post.text;
   }

   /// <summary>
   /// Same binding as gameRegistration for pay-per-play keys, sent to its own endpoint without the
   /// Game field.
   /// </summary>
   public virtual IEnumerator PPPRegistration ()
   {
      WWWForm myform = new WWWForm(  );
      myform.AddField( "id", "null" );
      myform.AddField( "OS", theplatform );
      myform.AddField( "Key", keycodeString );
      myform.AddField( "MAC", themacaddress );
      WWW registration_post = new WWW( "http://www.quabetix.example/pppelmfhustyeurmnv/PPPMod.php", myform );
      yield return registration_post;
      if(!String.IsNullOrEmpty(registration_post.error)){
         messageString = "You need to be connected to the Internet to finish the registration.";
         theresult = "Error";
      }
      else
         theresult = registration_post.text;
   }

   /// <summary>
   /// Same binding for subscription keys.
   /// </summary>
   public virtual IEnumerator MSSRegistration ()
   {
      WWWForm myform = new WWWForm(  );
      myform.AddField( "id", "null" );
      myform.AddField( "OS", theplatform );
      myform.AddField( "Key", keycodeString );
      myform.AddField( "MAC", themacaddress );
      WWW registration_post = new WWW( "http://www.quabetix.example/pppelmfhustyeurmnv/MSSMod.php", myform );
      yield return registration_post;
      if(!String.IsNullOrEmpty(registration_post.error)){
         messageString = "You need to be connected to the Internet to finish the registration.";
         theresult = "Error";
      }
      else
         theresult = registration_post.text;
   }

   /// <summary>
   /// Picks the licence kind by comparing the key with the subscription password, then the
   /// pay-per-play password, and otherwise treats it as a single-game key. Each branch posts the
   /// key, retries once after 2 s while theresult is still null, then acts on the reply: it
   /// registers an unassigned key, accepts a key bound to this machine, and reports any other
   /// address as another computer.
   /// </summary>
   public virtual IEnumerator checkRegister ()
   {
      string tempdate = null, validity = null;
      int tempkoins = 0;
      string substemp = generatePassword( emailString, "Subscription" );
      if( substemp == keycodeString ) // subscription
      {
         WWWForm subsform = new WWWForm(  );
         subsform.AddField( "id", "null" );
         subsform.AddField( "Key", keycodeString );
         WWW macaddress_post = new WWW( thesaddress, subsform );
         yield return macaddress_post;
         string[] subslines;
         if(!String.IsNullOrEmpty(macaddress_post.error)){
            messageString = "You need to be connected to the Internet to register your license.";
            theresult = "Error";
         }
         else
         {
            theresult = macaddress_post.text;
            if( theresult != null && theresult != string.Empty )
            {
               // The subscription reply is lines separated by "<br>". Removing "<br" leaves ">" as
               // the separator, so "A<br>B<br>C<br>D" becomes "A>B>C>D" and splits into A, B, C,
               // D. Index 1 is the bound address or "Unassigned", 2 the expiry and 3 the validity
               // word. Index 0 is ignored.
               theresult = theresult.Replace( "<br", string.Empty );
               // @">"[0] is the character '>', the separator that Split expects.
               subslines = theresult.Split( @">"[0] );
               theresult = subslines[1];
               tempdate = subslines[2];
               validity = subslines[3];
            }
         }
         if( theresult == null )
         {
            yield return new WaitForSeconds( 2 );
            macaddress_post = new WWW( thesaddress, subsform );
            yield return macaddress_post;
            if(!String.IsNullOrEmpty(macaddress_post.error)){
               messageString = "You need to be connected to the Internet to register your license.";
               theresult = "Error";
            }
            else
            {
               theresult = macaddress_post.text;
               if( theresult != null && theresult != string.Empty )
               {
                  theresult = theresult.Replace( "<br", string.Empty );
                  subslines = theresult.Split( @">"[0] );
                  theresult = subslines[1];
                  tempdate = subslines[2];
                  validity = subslines[3];
               }
            }
         }
         if( theresult == null )
            messageString = "Please wait one second and try again.";
         if( theresult == string.Empty )
            messageString = "This license is not registered as a previous purchase.";
         // An expired subscription stops here whatever address it is bound to.
         if( validity == "EXPIRED" )
            messageString = "This subscription has expired. Please visit quabetix.example to renew it.";
         else
         {
            // The key is still free, so MSSRegistration binds it to this machine and its reply
            // replaces theresult when it arrives. The credentials are saved to PlayerPrefs for
            // later launches.
            if( theresult == "Unassigned" )
            {
               StartCoroutine( MSSRegistration( ) );
               if( theresult != "Error" )
               {
                  unlocked = true;
                  expiration = tempdate;
                  PlayerPrefs.SetString( "Email", emailString );
                  PlayerPrefs.SetString( "KeyCode", keycodeString );
               }
            }
            if( theresult == themacaddress )
            {
               unlocked = true;
               expiration = tempdate;
               PlayerPrefs.SetString( "Email", emailString );
               PlayerPrefs.SetString( "KeyCode", keycodeString );
            }
         }
         // Any other non-empty reply is taken as the address of a different machine.
         if( theresult != "Error" && theresult != null && theresult != themacaddress && theresult != string.Empty && theresult != "Unassigned" )
            messageString = "Another computer is registered with these credentials.";
      }
      else
      {
         string kointemp = generatePassword( emailString, "PayPerPlay" );
         if( kointemp == keycodeString ) // ppp
         {
            // Coins are zeroed first, so a failed or refused check leaves the player with none.
            koins = 0;
            WWWForm pppform = new WWWForm(  );
            pppform.AddField( "id", "null" );
            pppform.AddField( "Key", keycodeString );
            WWW macaddress_post = new WWW( thepaddress, pppform );
            yield return macaddress_post;
            string[] lines;
            if(!String.IsNullOrEmpty(macaddress_post.error)){
               messageString = "You need to be connected to the Internet to register your license.";
               theresult = "Error";
            }
            else
            {
               theresult = macaddress_post.text;
               if( theresult != null && theresult != string.Empty )
               {
                  theresult = theresult.Replace( "<br", string.Empty );
                  lines = theresult.Split( @">"[0] );
                  theresult = lines[1];
                  // The third field of the pay-per-play reply is parsed as the coin count.
                  tempkoins = int.Parse( lines[2] );
               }
            }
            if( theresult == null )
            {
               yield return new WaitForSeconds( 2 );
               macaddress_post = new WWW( thepaddress, pppform );
               yield return macaddress_post;
               if(!String.IsNullOrEmpty(macaddress_post.error)){
                  messageString = "You need to be connected to the Internet to register your license.";
                  theresult = "Error";
               }
               else
               {
                  theresult = macaddress_post.text;
                  if( theresult != null && theresult != string.Empty )
                  {
                     theresult = theresult.Replace( "<br", string.Empty );
                     lines = theresult.Split( @">"[0] );
                     theresult = lines[1];
                     tempkoins = int.Parse( lines[2] );
                  }
               }
            }
            if( theresult == null )
            {
               print( theresult );
               messageString = "Please wait one second and try again.";
            }
            if( theresult == string.Empty )
               messageString = "This license is not registered as a previous purchase.";
            if( theresult == "Unassigned" )
            {
               StartCoroutine( PPPRegistration( ) );
               if( theresult != "Error" )
               {
                  // Pay-per-play never sets unlocked, so access depends on koins alone. A count
                  // below 1 is forced to 0 and the player is told the coins are gone.
                  unlocked = false;
                  koins = tempkoins;
                  PlayerPrefs.SetString( "Email", emailString );
                  PlayerPrefs.SetString( "KeyCode", keycodeString );
                  if( tempkoins < 1 )
                  {
                     messageString = "Your game coins are finished. Please visit www.quabetix.example to purchase some more.";
                     koins = 0;
                  }
               }
            }
            if( theresult == themacaddress )
            {
               unlocked = false;
               koins = tempkoins;
               PlayerPrefs.SetString( "Email", emailString );
               PlayerPrefs.SetString( "KeyCode", keycodeString );
               if( tempkoins < 1 )
               {
                  messageString = "Your game coins are finished. Purchase some more at quabetix.example.";
                  koins = 0;
               }
            }
            if( theresult != "Error" && theresult != null && theresult != themacaddress && theresult != string.Empty && theresult != "Unassigned" )
               messageString = "Another computer is registered with these credentials.";
         }
         else
         {
            // Single-game keys get a plain reply that is used whole, with no line splitting.
            WWWForm myform = new WWWForm(  );
            myform.AddField( "id", "null" );
            myform.AddField( "Game", "Island Racer" );
            myform.AddField( "Key", keycodeString );
            WWW check_post = new WWW( themaddress, myform );
            yield return check_post;
            if(!String.IsNullOrEmpty(check_post.error)){
               messageString = "You need to be connected to the Internet to register your Game.";
               theresult = "Error";
            }
             else
               theresult = check_post.text;
            if( theresult == null )
            {
               yield return new WaitForSeconds( 2 );
               check_post = new WWW( themaddress, myform );
               yield return check_post;
               if(!String.IsNullOrEmpty(check_post.error)){
                  messageString = "You need to be connected to the Internet to register your Game.";
                  theresult = "Error";
               }
                else
                  theresult = check_post.text;
            }
            if( theresult == null )
            {
               print( theresult );
               messageString = "Please wait one second and try again.";
            }
            if( theresult == string.Empty )
               messageString = "This license is not registered as a previous purchase.";
            if( theresult == "Unassigned" )
            {
               // A free key is bound to this machine through gameRegistration, and the credentials
               // are saved.
               StartCoroutine( gameRegistration( ) );
               if( theresult != "Error" )
               {
                  unlocked = true;
                  PlayerPrefs.SetString( "Email", emailString );
                  PlayerPrefs.SetString( "KeyCode", keycodeString );
               }
            }
            if( theresult == themacaddress )
            {
               unlocked = true;
               PlayerPrefs.SetString( "Email", emailString );
               PlayerPrefs.SetString( "KeyCode", keycodeString );
            }
            if( theresult != "Error" && theresult != null && theresult != themacaddress && theresult != string.Empty && theresult != "Unassigned" )
               messageString = "Another computer is registered with these credentials.";
         }
      }
   }

   /// <summary>
   /// Returns the hardware address as text. Windows asks MacFinder. macOS runs ifconfig on en0 and
   /// takes the 17 characters, the length of "aa:bb:cc:dd:ee:ff", after "ether" and a space. Linux
   /// takes the 17 characters that end two characters before the first newline of "ifconfig -a".
   /// Any other platform returns null.
   /// </summary>
   public static string getMacAddress( )
   {
      string localmac = null;
      if( Application.platform == RuntimePlatform.WindowsPlayer )
         localmac = MacFinder.GetMacAddress( );
      if( Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor )
      {
         localmac = Boo.Lang.Builtins.shell( "/sbin/ifconfig", "en0" );
         localmac = localmac.Substring( localmac.IndexOf( "ether" ) + 6, 17 );
      }
      if( Application.platform == RuntimePlatform.LinuxPlayer )
      {
         localmac = Boo.Lang.Builtins.shell( "ifconfig", "-a" );
         localmac = localmac.Substring( localmac.IndexOf( "\n" ) - 19, 17 );
      }
      return localmac;
   }
}
