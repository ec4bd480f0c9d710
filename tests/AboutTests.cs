using System;
using UnityEngine;
using Xunit;

public class AboutTests : Harness
{
	public AboutTests()
	{
		StartServer();
		GUIAbout.koins = 0;
		GUISettingss.lite = false;
		Engine.LoadLevel("About");
		Type("frames 2");
	}

	public override void Dispose()
	{
		// Clears the paid address a test may have set, so the next test's checkout starts unpaid.
		PayPalLibrary.PayPalAPICaller.Paid(null);
		base.Dispose();
	}

	[Fact]
	public void LocalKeyCheckRefusesMalformedAndWrongKeys()
	{
		Type("field 1 bob@example.com", "field 2 12345", "click Unlock");
		Assert.Contains("Please fill in each field with a valid email address and key code.", Screen);
		Type("field 1 bob@example", "field 2 " + new string('K', 30), "click Unlock");
		Assert.Contains("Invalid Email or Key Code", Screen);
		Assert.False(GUIAbout.unlocked);
	}

	[Fact]
	public void VerifyAsksTheDatesServerWhichRefuses()
	{
		Type("field 1 bob@example.com", "frames 1", "click Verify", "frames 2");
		Assert.Contains("Label \"There is no purchase from this email address\"", Screen);
		// With no web address set, Verify must report that an Internet connection is needed.
		Environment.SetEnvironmentVariable("ISLANDRACER_WEB", null);
		Type("click Verify", "frames 2");
		Assert.Contains("You need to be connected to the Internet to verify your purchase.", Screen);
		Assert.False(GUIAbout.unlocked);
	}

	[Fact]
	public void ExpressCheckoutWaitsWhileUnpaid()
	{
		var about = (GUIAbout)UnityEngine.Object.FindObjectOfType(typeof(GUIAbout));
		about.StartCoroutine(about.DelayedVerification());
		// Twenty unpaid seconds must show no thanks; after Paid, three more seconds are enough.
		Type("seconds 20");
		Assert.DoesNotContain("Thank you for your purchase", Screen);
		PayPalLibrary.PayPalAPICaller.Paid("bob@example.com");
		Type("seconds 3");
		Assert.Contains("Thank you for your purchase. Verifying your email address", Screen);
		Assert.False(GUIAbout.unlocked);
	}
}
