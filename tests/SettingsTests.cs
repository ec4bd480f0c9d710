/*
 * Checks the Settings screen buttons. Before each test the constructor resets the island, track,
 * mode, car and colour to fixed values and loads the level. The test then clicks or hovers
 * controls and reads the labels, statics and loaded level.
 */
using UnityEngine;
using Xunit;

public class SettingsTests : Harness
{
	public SettingsTests()
	{
		GUISettingss.selectIsland = GUISettingss.selectTrack = GUISettingss.selectionMode = 0;
		GUISettingss.selectCar = 0;
		GUISettingss.selectedColor = 8;
		Engine.LoadLevel("Settings");
		Type("frames 2");
	}

	[Fact]
	public void IslandButtonCyclesTheIslandInItsLabel()
	{
		Assert.Contains("Label \"Randomized Island\\nTrack On-Road Regular\"", Screen);
		Type("click Island");
		Assert.Contains("Label \"Tropical Island\\nTrack On-Road Regular\"", Screen);
		// Two more clicks bring the label back to Randomized, so the island button cycles through
		// three islands.
		Type("click Island", "click Island");
		Assert.Contains("Label \"Randomized Island", Screen);
		Type("click Track");
		Assert.Contains("Track On-Road Counterflow", Screen);
		Assert.True(GUISettingss.countercourse);
		// Right then left twice from car 0 wraps round to the last car.
		Type("mouse CarRight", "mouse CarLeft", "mouse CarLeft");
		Assert.Equal(GUISettingss.Car.Length - 1, GUISettingss.selectCar);
		Type("mouse Color3");
		Assert.Equal(3, GUISettingss.selectedColor);
		// In the FINISHED state, Match switches the state to RESTART, and the next click loads the
		// chosen level.
		GUINavegation.gamestate = "FINISHED";
		Type("click Match");
		Assert.Equal("RESTART", GUINavegation.gamestate);
		Type("click");
		Assert.Equal("Randomized On-Road", Application.loadedLevelName);
	}
}
