// Stand-in for the PayPal billing library (PayPalLibrary.PayPalAPICaller) that GUIAbout calls.
// Billing cannot be had here: it always answers unpaid. Only a test's own call to Paid may set a paid answer.
namespace PayPalLibrary
{
	public class PayPalAPICaller
	{
		internal static string paidAddress;
		public string ReturnMessage { get; set; } = "";
		public bool Sandbox { get; set; }
		public string Address { get; private set; } = "";

		// For a test only: the next callers answer as if this address had paid.
		public static void Paid(string address) => paidAddress = address;

		public void SetCredentials(string user, string password, string signature) { }
		public bool ExpressCheckout(string returnUrl, string cancelUrl, string description, string amount, string currency, bool shipping)
		{
			ReturnMessage = paidAddress == null ? "Payment unavailable" : "https://www.paypal.example/checkout?token=TEST";
			return paidAddress != null;
		}
		public bool GetShippingDetails()
		{
			Address = paidAddress ?? "";
			return paidAddress != null;
		}
		public bool ConfirmPayment(string amount, string currency) => paidAddress != null;
	}
}
