/*
 * Tracks session data for the game as a scene singleton. On Awake it raises a saved launch counter
 * and works out the seconds since the last saved play time. While running, it notes when the app
 * loses focus and how long it stayed away. Both focus loss and quitting write the current UTC time
 * under "lastPlayTime" in round-trip format, and the next launch reads that value back. Awake
 * reads SaveGame.instance, so that singleton must already be set when this object wakes.
 */
using UnityEngine;
using System;
using System.Globalization;

public class ApplicationController : MonoBehaviour
{
	public string applicationKeystoreKey;
	public string applicationKeyStoreName;
	public string applicationSigningKey;

	public static ApplicationController instance;

	int timesPlayed;
	DateTime lastPlayTime;
	float timeSinceLastPlay;
	/// <summary>
	/// Starts at -1, and each focus gain replaces it with the seconds since lastUnfocusTime.
	/// </summary>
	float lastUnfocusDuration = -1;
	DateTime lastUnfocusTime;
	bool hasUnfocused = false;
	
	void Awake()
	{
		instance = this;

		timesPlayed = SaveGame.instance.LoadKeyValueInt("timesPlayed");
		// A fresh install loads 0, because LoadKeyValueInt defaults to 0, so the first launch
		// stores 1. GameController checks for that value to hold its loading screen longer on the
		// first launch.
		timesPlayed++;
		SaveGame.instance.SetKeyValue("timesPlayed", timesPlayed);


		ComputeTimeSinceLastPlay();
	}

	void OnApplicationQuit()
	{
		HandleQuitting(true);
	}

	void OnApplicationFocus(bool isFocused)
	{
		if (isFocused)
		{
			TimeSpan unfocusDuration = DateTime.UtcNow - lastUnfocusTime;
			lastUnfocusDuration = (float) unfocusDuration.TotalSeconds;
		}
		else
		{
			lastUnfocusTime = DateTime.UtcNow;
			hasUnfocused = true;
		} 

		// Losing focus is handled like quitting, so the last play time is also saved each time the
		// app goes to the background.
		HandleQuitting(!isFocused);
	}
	
	void HandleQuitting(bool isQuitting)
	{
		if (isQuitting)
		{
			DateTime now = DateTime.UtcNow;
			// The "o" format is culture independent and keeps the UTC kind, which
			// TryParseSavedTime relies on when it reads the value back.
			SaveGame.instance.SetKeyValue("lastPlayTime", now.ToString("o"));
		}
	}

	void ComputeTimeSinceLastPlay()
	{
		string lastPlayTimeString = SaveGame.instance.LoadKeyValueString("lastPlayTime", string.Empty);
		DateTime now = DateTime.UtcNow;

		// One that no longer reads counts as no previous session.
		if (TryParseSavedTime(lastPlayTimeString, out lastPlayTime))
		{
			TimeSpan timeSinceLastPlayTimeSpan = now - lastPlayTime;
			// Stays 0 when no time was saved or the value does not parse, and lastPlayTime then
			// keeps its default value.
			timeSinceLastPlay = (float) timeSinceLastPlayTimeSpan.TotalSeconds;
		}
	}

	/// <summary>
	/// Reads a time saved with ToString("o"), the round-trip format, which reads the same in every
	/// culture; a time saved earlier in the culture's own format still reads under that culture.
	/// </summary>
	public static bool TryParseSavedTime(string text, out DateTime time)
	{
		// With RoundtripKind a saved UTC time reads back as UTC, so subtracting it from
		// DateTime.UtcNow gives real elapsed seconds.
		return DateTime.TryParseExact(text, "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out time)
			|| DateTime.TryParse(text, out time);
	}

	public int GetTimesPlayed()
	{
		return timesPlayed;
	}

	public DateTime GetLastPlayTime()
	{
		return lastPlayTime;
	}

	public float GetTimeSinceLastPlay()
	{
		return timeSinceLastPlay;
	}

	public float GetLastUnfocusDuration()
	{
		return lastUnfocusDuration;
	}

	public bool GetHasUnfocused()
	{
		return hasUnfocused;
	}
}
