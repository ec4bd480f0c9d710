/*
 * Tracks race progress against the checkpoint count, taking lastCP from the finish checkpoint's
 * name. Once CheckPointsControl.currentnumber passes lastCP, the finish text is written once,
 * chosen by selectionMode. Mode 0 also shows a running lap time and rates it against lowertime and
 * uppertime. Mode 2 records when the first of the two players finishes and sets
 * GUINavegation.finished ten seconds later. After a time or checkpoint limit, players who are
 * neither unlocked nor holding koins are sent to the About scene, while players with koins get
 * checkPPPRegister started once.
 */
using System;
using System.Collections;
using System.Text;
using UnityScript.Lang;
using UnityEngine;

[Serializable]
public class GUITimer : MonoBehaviour
{
	public GameObject startCheckPoint;

	public GameObject finishCheckPoint;

	[NonSerialized]
	public static string playAgainMessage = string.Empty;

	private float startTime;

	private float raceTime;

	[NonSerialized]
	public static int lastCP;

	public GUIText finishtext;

	public float uppertime;

	public float lowertime;

	private bool pppcheck;

	private bool showresult;

	private float finishTime;

	private bool onefinished;

	public int waypoints;

	public GUITimer()
	{
		showresult = true;
	}

	public virtual void Start()
	{
		onefinished = false;
		finishTime = 0;
		showresult = true;
		CheckPointsControl.currentnumber = 0;
		CheckPointsControl.opponentnumber = 0;
		finishtext.text = string.Empty;
		if (finishCheckPoint)
		{
			// Drops the first two characters of the name and parses the rest. A name such as
			// "cp12" gives lastCP 12, and GUIPosition then shows a total of 13.
			lastCP = UnityBuiltins.parseInt(finishCheckPoint.name.Substring(2, finishCheckPoint.name.Length - 2));
		}
		pppcheck = false;
		Car.waypoints = waypoints;
		if (GUISettingss.countercourse)
		{
			Car.WPnumber = waypoints;
		}
		else
		{
			Car.WPnumber = 0;
		}
	}

	public virtual void Update()
	{
		// For selectionGame 0 and 1, lastCP is re-read on every frame.
		if (GUISettingss.selectionGame < 2 && finishCheckPoint)
		{
			lastCP = UnityBuiltins.parseInt(finishCheckPoint.name.Substring(2, finishCheckPoint.name.Length - 2));
		}
		if (CheckPointsControl.currentnumber == 0)
		{
			// startTime keeps moving until the first checkpoint is taken, so lap time counts from
			// that checkpoint.
			startTime = Time.time;
		}
		if (CheckPointsControl.currentnumber > lastCP)
		{
			// showresult lets this block run once per race; it also cuts acceleration through
			// GUICounter.accelcontrol.
			if (showresult)
			{
				GUICounter.accelcontrol = 0;
				if (GUISettingss.selectionMode == 0)
				{
					// raceTime stops updating once the finish is passed, so the rating uses the
					// final lap time. With lowertime 60 and uppertime 90, a 75-second lap rates
					// Intermediate.
					if (raceTime >= uppertime)
					{
						finishtext.text = "Amateur\nRacer";
					}
					if (raceTime >= lowertime && raceTime < uppertime)
					{
						finishtext.text = "Intermediate\nRacer";
					}
					if (raceTime < lowertime)
					{
						finishtext.text = "Professional\nRacer";
					}
				}
				if (GUISettingss.selectionMode == 1)
				{
					if (CheckPointsControl.myposition == "1St")
					{
						finishtext.text = "Congratulations\nYou won the race";
					}
					else
					{
						finishtext.text = "Sorry\nYou lost the race";
					}
				}
				if (GUISettingss.selectionMode == 2)
				{
					if (CheckPointsControl.myposition == "1St")
					{
						finishtext.text = "Congratulations\nYou won the race";
						playAgainMessage = string.Empty;
					}
					else
					{
						finishtext.text = "Sorry\nYou lost the race";
						playAgainMessage = "Sorry, you lost the race.\n";
					}
					// If the opponent has not finished yet, our finish starts the 10-second
					// countdown.
					if (CheckPointsControl.opponentnumber <= lastCP && !onefinished)
					{
						finishTime = Time.time;
						onefinished = true;
					}
				}
				showresult = false;
			}
		}
		else if (GUISettingss.selectionMode == 0)
		{
			raceTime = Time.time - startTime;
			int minutes = (int)(raceTime / 60);
			int seconds = (int)(raceTime % 60);
			// Example: raceTime 75.36 gives minutes 1, seconds 15 and tenths 3, shown as 01:15:03,
			// with the last field padded to two digits.
			int tenths = (int)(raceTime * 10 % 10);
			string timeText = string.Format("{0:00}:{1:00}:{2:00}", new object[]
			{
				minutes,
				seconds,
				tenths
			});
			GetComponent<GUIText>().text = new StringBuilder("\nLap Time\n").Append(timeText)
				.ToString();
		}
		// The opponent finished while we are still racing, so the play-again message comes from
		// our current place and the countdown starts.
		if (CheckPointsControl.opponentnumber > lastCP && GUISettingss.selectionMode == 2)
		{
			if (!onefinished)
			{
				if (CheckPointsControl.currentnumber <= lastCP)
				{
					if (CheckPointsControl.myposition == "1St")
					{
						playAgainMessage = string.Empty;
					}
					else
					{
						playAgainMessage = "Sorry, you lost the race.\n";
					}
					finishTime = Time.time;
					onefinished = true;
				}
			}
		}
		// Randomized games hit the limit after 90 seconds or past checkpoint 4; the others hit it
		// after 120 seconds since the level loaded.
		if (GUISettingss.selectionGame < 2 && (Time.timeSinceLevelLoad > 90 || CheckPointsControl.currentnumber > 4) || GUISettingss.selectionGame >= 2 && Time.timeSinceLevelLoad > 120)
		{
			if (GUIAbout.unlocked || GUIAbout.koins > 0)
			{
				// pppcheck lets the check start at most once after each Start; a koin already
				// charged skips it.
				if (!GUIAbout.coincharged && GUIAbout.koins > 0 && !pppcheck)
				{
					pppcheck = true;
					StartCoroutine_Auto(checkPPPRegister());
				}
			}
			else
			{
				StartCoroutine_Auto(FinishGame());
			}
		}
		if (onefinished)
		{
			float elapsed = Time.time - finishTime;
			if (elapsed > 10)
			{
				GUINavegation.finished = true;
			}
		}
	}

	public virtual IEnumerator FinishGame()
	{
		// Online games call GUINavegation.StopGame and wait 2 seconds before the About scene
		// loads.
		if (GUISettingss.selectionMode == 2)
		{
			GUINavegation.StopGame();
			yield return new WaitForSeconds(2);
		}
		Application.LoadLevel("About");
	}

	/// <summary>
	/// Posts the key to GUIAbout.thepaddress and removes "&lt;br" from the reply. It then splits
	/// the reply on '&gt;', reading an address at index 1 and a koin count at index 2, and retries
	/// once after 2 seconds if the result is null.
	/// </summary>
	public virtual IEnumerator checkPPPRegister()
	{
		int tempkoins = 0;
		WWWForm myform = new WWWForm();
		myform.AddField("id", "null");
		myform.AddField("Key", PlayIntroSound.thecode);
		WWW macaddress_post = new WWW(GUIAbout.thepaddress, myform);
		yield return macaddress_post;
		string theresult;
		string[] lines;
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
				lines = theresult.Split('>');
				theresult = lines[1];
				tempkoins = UnityBuiltins.parseInt(lines[2]);
			}
		}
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
					lines = theresult.Split('>');
					theresult = lines[1];
					tempkoins = UnityBuiltins.parseInt(lines[2]);
				}
			}
		}
		// A request error zeroes koins; an address that does not match GUIAbout.getMacAddress
		// leaves them unchanged.
		if (theresult == "Error")
		{
			GUIAbout.koins = 0;
		}
		string themacaddress = GUIAbout.getMacAddress();
		if (theresult == themacaddress)
		{
			if (tempkoins < 1)
			{
				GUIAbout.koins = 0;
			}
			else
			{
				// Charges one koin with a second post. Only if that post succeeds do koins become
				// the fetched count minus 1, coincharged get set and the sound play.
				myform = new WWWForm();
				myform.AddField("id", "null");
				myform.AddField("Key", PlayIntroSound.thecode);
				macaddress_post = new WWW(GUIAbout.theppaddress, myform);
				yield return macaddress_post;
				if (string.IsNullOrEmpty(macaddress_post.error))
				{
					GUIAbout.koins = tempkoins - 1;
					GUIAbout.coincharged = true;
					audio.Play();
				}
			}
		}
	}

	public virtual void Main()
	{
	}
}
