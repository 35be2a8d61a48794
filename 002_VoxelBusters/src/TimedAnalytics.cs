/*
 * Keeps saved play-time and death totals and sends a timed_report analytics event on a schedule of
 * minute intervals. PlayTimer adds 60 seconds to the saved total once a minute. AnalyticsTimer
 * waits each entry of intervalMinutes in turn, saving its position so a restart resumes the
 * schedule, then repeats the last interval without end. Each report gathers bought characters,
 * lives amount, completed levels, launch count, play time and deaths.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TimedAnalytics : MonoBehaviour {
	public static TimedAnalytics instance;

	public int[] intervalMinutes;
	public int totalSecondsPlayed { get; private set; }

	private int totalDeaths;

	void Awake() {
		instance = this;
	}

	int intervalMinutesIndex = 0;
	LivesController livesController;

	// Use this for initialization
	void Start () {
		livesController = FindObjectOfType<LivesController>();
		totalDeaths = SaveGame.instance.LoadKeyValueInt("ta_d");
		EventDelegateCreator.instance.GetEventDelegate("player_loose").Register(PlayerLooseCallback, -1);
		totalSecondsPlayed = SaveGame.instance.LoadKeyValueInt("tsp");
		intervalMinutesIndex = SaveGame.instance.LoadKeyValueInt("intervalMinutesIndex");

		StartCoroutine(PlayTimer());
		StartCoroutine(AnalyticsTimer());
	}

	public void PlayerLooseCallback() {
		totalDeaths++;
		SaveGame.instance.SetKeyValue("ta_d", totalDeaths);
	}

	private IEnumerator PlayTimer() {
		while (true) {
			yield return new WaitForSeconds(60);
			// Only whole minutes count: a session that ends after 59 seconds adds nothing.
			totalSecondsPlayed += 60;
			SaveGame.instance.SetKeyValue("tsp", totalSecondsPlayed);
		}
	}

	private IEnumerator AnalyticsTimer() {
		// wait for intervals to click and send analytics
		while(true) {
			// With intervals {5, 30}, reports come after 5 minutes, then 30, then every 30 after
			// that; the index is saved after each wait.
			if (intervalMinutesIndex < intervalMinutes.Length) {
				yield return new WaitForSeconds(60 * (intervalMinutes[intervalMinutesIndex]));
				intervalMinutesIndex++;
				SaveGame.instance.SetKeyValue("intervalMinutesIndex", intervalMinutesIndex);
			} else {
				// Reuses the last interval, so the array needs at least one entry.
				yield return new WaitForSeconds(60 * (intervalMinutes[intervalMinutes.Length - 1]));
			}

			Debug.Log("Doing timed analytics report");

			int charactersBought = 0;
			// Counts bought characters by checking every index of the character list.
			for (int i = 0; i < CharactersController.instance.GameCharacters().Length; i++) {
				if (CharactersController.instance.IsCharacterBought(i)) {
					charactersBought++;
				}
			}

			AnalyticsController.instance.CustomEvent("timed_report",
			                                         new Dictionary<string, object> {
			                                         	{"characters_bought", charactersBought},
			                                         	{"diamonds", livesController.GetAmount()},
			                                         	{"levels_completed", LevelController.instance.totalLevelsCompleted},
			                                         	{"times_launched", ApplicationController.instance.GetTimesPlayed()},
			                                         	{"time_played", totalSecondsPlayed},
			                                         	{"total_deaths", totalDeaths}
			                                         }
			);
		}
	}
}
