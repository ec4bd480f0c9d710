/*
 * Runs races on Tropical On-Road. Start resets the settings statics and loads the level, and
 * DriveThrough puts a car on a checkpoint and then lifts it away, so each call is one pass. Tests
 * read the checkpoint counters, HUD text, camera and car physics after letting frames or seconds
 * pass. Mode 0 races alone, and mode 1 adds CarAI.
 */
using UnityEngine;
using Xunit;

public class RaceTests : Harness
{
	void Start(int mode, bool countercourse = false)
	{
		GUISettingss.selectionGame = 2;
		GUISettingss.selectionMode = mode;
		GUISettingss.countercourse = countercourse;
		GUISettingss.proracer = false;
		GUISettingss.selectCar = 1;
		// Koins, place and chat are reset because earlier races leave these statics changed.
		GUIAbout.koins = 0;
		CheckPointsControl.myposition = "1St";
		GUINavegation.showchat = false;
		Engine.LoadLevel("Tropical On-Road");
		Type("frames 2");
	}

	static GameObject Car => GameObject.Find("Car");

	void DriveThrough(string checkpoint, string car = "Car")
	{
		// Two frames on the checkpoint let it register the car. Lifting the car 100 units then
		// takes it off, so the next checkpoint is a separate pass.
		GameObject.Find(car).transform.position = GameObject.Find(checkpoint).transform.position;
		Type("frames 2");
		GameObject.Find(car).transform.position += Vector3.up * 100;
		Type("frames 2");
	}

	[Fact]
	public void CountdownThenTheCarDrivesOnTheGround()
	{
		Start(0);
		Assert.True(CarSpawnPrefab.carcreated);
		// The countdown shows "3" at load and "GO" three seconds later, which is also when
		// accelcontrol reaches 1.
		Assert.Equal("3", GameObject.Find("GUICounter").guiText.text);
		Type("seconds 3");
		Assert.Equal("GO", GameObject.Find("GUICounter").guiText.text);
		Assert.Equal(1f, GUICounter.accelcontrol);
		Vector3 before = Car.transform.position;
		Type("hold Acceleration 1", "seconds 3");
		Assert.True(Car.rigidbody.velocity.magnitude > 5);
		Assert.True((Car.transform.position - before).magnitude > 10);
		// The car must stay within one unit of its start height while driving, so it neither sinks
		// nor takes off.
		Assert.InRange(Car.transform.position.y, before.y - 1, before.y + 1);
		Type("hold Acceleration 0", "hold Brake 1", "frames 2");
		Assert.True(GameObject.Find("Car/BrakeLights/Light1").GetComponent<Light>().enabled);
	}

	[Fact]
	public void CameraKeysChangeTheViewAndConesShrinkWhenHit()
	{
		Start(0);
		Type("seconds 1", "key Camera");
		Transform cam = Camera.main.transform;
		Assert.Equal(GameObject.Find("Car/Camera2").transform.position, cam.position);
		Type("key Camera");
		Assert.Equal(GameObject.Find("Car/Camera3").transform.position, cam.position);
		Input.Press("LookBack");
		Type("frames 1");
		Assert.Equal(GameObject.Find("Car/Cameraback").transform.position, cam.position);
		Type("frames 1", "key MouseDriving");
		Assert.True(GameObject.Find("Camera/DrivingWheel"));
		GameObject cone = GameObject.Find("Props/Cones/Cone");
		Car.transform.position = cone.transform.position + Vector3.up;
		Car.rigidbody.velocity = Car.transform.forward * 20;
		Type("frames 2");
		Assert.True(cone.GetComponent<ConeShrinker>().shrinked);
		Assert.True(GameObject.Find("Car/CrashSound").audio.isPlaying);
	}

	[Fact]
	public void CheckpointsCountOnlyInOrder()
	{
		Start(0);
		DriveThrough("CP1");
		// CP1 before CP0 is ignored. The count only grows from CP0 onward, so two passes in order
		// read "2 / 6".
		Assert.Equal(0, CheckPointsControl.currentnumber);
		DriveThrough("CP0");
		DriveThrough("CP1");
		Assert.Equal(2, CheckPointsControl.currentnumber);
		Assert.Contains("Checkpoints\n2 / 6", GameObject.Find("GUIPosition").guiText.text);
	}

	[Fact]
	public void CounterCourseCountsCheckpointsInReverse()
	{
		Start(0, true);
		DriveThrough("CP0");
		// In counter course CP0 alone counts nothing, and the order runs CP5 then CP4.
		Assert.Equal(0, CheckPointsControl.currentnumber);
		DriveThrough("CP5");
		DriveThrough("CP4");
		Assert.Equal(2, CheckPointsControl.currentnumber);
	}

	[Theory]
	[InlineData(0, "Professional\nRacer")]
	[InlineData(30, "Intermediate\nRacer")]
	[InlineData(61, "Amateur\nRacer")]
	public void FinishRankFollowsTheLapTime(float seconds, string rank)
	{
		Start(0);
		// Limits of 20 and 60 seconds sort the lap times. 0 s gives Professional, 30 s
		// Intermediate and 61 s Amateur.
		Levels.timer.lowertime = 20;
		Levels.timer.uppertime = 60;
		DriveThrough("CP0");
		Type("seconds " + seconds);
		foreach (string cp in new[] { "CP1", "CP2", "CP3", "CP4", "CP5" }) DriveThrough(cp);
		Assert.Equal(rank, Levels.timer.finishtext.text);
		// After the finish, acceleration control goes back to 0.
		Assert.Equal(0f, GUICounter.accelcontrol);
	}

	[Fact]
	public void PlaceFollowsTheCheckpointsOfBothCars()
	{
		Start(1);
		Assert.True(GameObject.Find("CarAI"));
		DriveThrough("CP0");
		Assert.Equal("1St", CheckPointsControl.myposition);
		foreach (string cp in new[] { "CP0", "CP1", "CP2" }) DriveThrough(cp, "CarAI");
		// CarAI has passed three checkpoints to the player's one, so the player drops from "1St"
		// to "2nd".
		Assert.Equal(3, CheckPointsControl.opponentnumber);
		Assert.Equal("2nd", CheckPointsControl.myposition);
		Assert.StartsWith("2nd Place", GameObject.Find("GUIPosition").guiText.text);
	}

	[Fact]
	public void OnlineRaceEndsWhenTheOpponentFinishesFirst()
	{
		Start(2);
		// Six is the full checkpoint count shown on the HUD, so the online opponent counts as
		// finished.
		CheckPointsControl.opponentnumber = 6;
		Type("seconds 11");
		Assert.True(GUINavegation.finished);
	}

	[Fact]
	public void ComputerCarFollowsTheWaypoints()
	{
		Start(1);
		GUISettingss.proracer = true;
		Type("seconds 25");
		Assert.True(CheckPointsControl.opponentnumber >= 2);
		GameObject ai = GameObject.Find("CarAI");
		// The AI car must be within 100 units of the waypoint whose number is held in
		// Car.WPnumber.
		Vector3 wp = GameObject.Find("WP" + global::Car.WPnumber).transform.position;
		Assert.True((ai.transform.position - wp).magnitude < 100);
	}

	[Fact]
	public void WheelTellsRoadFromDirt()
	{
		Start(0);
		Type("seconds 1");
		Wheel wheel = GameObject.Find("Car/Wheels/WheelFL").GetComponent<Wheel>();
		Assert.True(wheel.OnRoad(GameObject.Find("WP3").transform.position));
		Assert.False(wheel.OnRoad(new Vector3(1000, 10, 1000)));
		Car.transform.position = new Vector3(1000, Car.transform.position.y, 1000);
		Type("frames 3");
		Assert.True(Car.GetComponent<Car>().offRoad);
	}

	[Fact]
	public void TrialStopsTheRaceAndOpensAbout()
	{
		Start(0);
		// After 119 seconds the trial race is still running, and two seconds later About has
		// replaced it.
		Type("seconds 119");
		Assert.Equal("Tropical On-Road", Application.loadedLevelName);
		Type("seconds 2");
		Assert.Equal("About", Application.loadedLevelName);
	}
}
