using UnityEngine;
using Xunit;

public class IntroTests : Harness
{
	[Fact]
	public void IntroReadsTheKeyCodeAndChoicesAndOpensSettings()
	{
		// Values stored before the intro loads are the ones it must read.
		PlayerPrefs.SetString("KeyCode", "stored");
		PlayerPrefs.SetInt("Car", 4);
		PlayerPrefs.SetString("Password", "secret");
		Engine.LoadLevel("Intro");
		// The intro is still showing after one second and has opened Settings by three.
		Type("seconds 1");
		Assert.Equal("Intro", Application.loadedLevelName);
		Assert.Equal("stored", PlayIntroSound.thecode);
		Assert.Equal(4, GUISettingss.selectCar);
		Type("seconds 2");
		Assert.Equal("Settings", Application.loadedLevelName);
		// Quitting must leave no stored Password behind.
		Type("quit");
		Assert.Equal("", PlayerPrefs.GetString("Password", ""));
	}

	[Fact]
	public void ChoicesSavedOnQuitAreRestoredByTheLiteIntro()
	{
		GUISettingss.selectionGame = 1;
		GUISettingss.selectIsland = 0;
		GUISettingss.selectTrack = 3;
		GUISettingss.selectCar = 4;
		GUISettingss.proracer = false;
		Engine.LoadLevel("Settings");
		Type("frames 2", "click Faster Render", "quit");
		// A fresh engine clears the statics; the lite intro must restore selectCar, noshadows and
		// the rest from what the quit saved.
		Engine.Reset();
		GUISettingss.selectCar = 0;
		GUISettingss.noshadows = false;
		Levels.Register(true);
		Engine.LoadLevel("Intro");
		Type("seconds 5");
		Assert.Equal("Settings", Application.loadedLevelName);
		Assert.Equal(4, GUISettingss.selectCar);
		Assert.True(GUISettingss.noshadows && GUISettingss.countercourse && GUISettingss.lite);
		Assert.Equal(1, GUISettingss.selectionGame);
		Assert.False(GUIAbout.unlocked);
	}

	[Fact]
	public void NavigationBarOpensEachScreen()
	{
		Engine.LoadLevel("Settings");
		Type("frames 1", "click Instructions");
		Assert.Contains("Playing Island Racer is easy and fun.", Screen);
		Type("click About");
		Assert.Equal("About", Application.loadedLevelName);
		Type("click Settings");
		Assert.Contains("Grid \"Settings\" = 0", Screen);
	}
}
