using System.Net.NetworkInformation;

public class MacFinder
{
	// The first network interface's MAC address.
	public static string GetMacAddress()
	{
		foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
			return nic.GetPhysicalAddress().ToString();
		return string.Empty;
	}
}
