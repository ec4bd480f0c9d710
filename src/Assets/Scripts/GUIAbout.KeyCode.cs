public partial class GUIAbout {
   // The key code that an email is sold under for a product ("Island", "Subscription", "PayPerPlay").
   public static string generatePassword( string email, string product ) {
      // Hashes product, "#", then email, e.g. "Island#" followed by the address; the hex digest is
      // upper-cased.
      return Md5.Md5Sum( product + "#" + email ).ToUpper( );
   }
}
