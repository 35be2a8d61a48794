/*
 * Publishes the most recently awakened DailyGiftTimer through a static field.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyGiftTimer : Timer
{
	public static DailyGiftTimer instance;

	private void Awake()
	{
		instance = this;
	}
}
