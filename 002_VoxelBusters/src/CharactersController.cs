/*
 * Owns the character roster found among its child objects. At Start it restores the saved
 * selection, falls back to index 0 when that character is not owned, and activates the selected
 * character's speciality. Every purchase goes through HandleCharacterPurchase, which marks the
 * character bought and saved, drops it from the cached unbought lists and fires "buy_character".
 * Those basic and special lists are built only after LevelController reports started, because
 * revealing a character depends on the current level, and the started flag marks that point.
 * Characters are looked up by uniqueIndex, not by array position.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CharactersController : MonoBehaviour
{
	public static CharactersController instance;

	int currentCharacterIndex;
	GameCharacter currentCharacter;
	LivesController livesController;

	public bool started = false;

	EventDelegate selectCharacterDelegate;
	EventDelegate buyCharacterDelegate;

	/// <summary>
	/// Stays -1 until a purchase is made this session, then holds the uniqueIndex of the latest
	/// one.
	/// </summary>
	int lastBoughtCharacterIndex = -1;

	/// <summary>
	/// Holds characters that are revealed but not bought. The list is empty until
	/// WaitLevelControllerReady fills it, and afterwards this class only removes entries on
	/// purchase.
	/// </summary>
	List<GameCharacter> unboughtCharactersBasic = new List<GameCharacter>();
	List<GameCharacter> unboughtCharactersSpecial = new List<GameCharacter>();

	public GameCharacter[] gameCharacters { get; private set; }
	
	void Awake()
	{
		// The array follows child hierarchy order. GetCharacterByIndex only uses that order as a
		// fast path before scanning by uniqueIndex.
		gameCharacters = GetComponentsInChildren<GameCharacter>();

		instance = this;
	}

	void ActivateCharacterSpeciality()
	{
		// If a character has no CharacterSpeciality component, whatever speciality is globally
		// active gets deactivated. Otherwise the character's own speciality activates.
		CharacterSpeciality characterSpeciality = gameCharacters[currentCharacterIndex].GetComponent<CharacterSpeciality>();

		if (characterSpeciality == null)
		{
			if (CharacterSpeciality.currentCharacterSpeciality != null)
				CharacterSpeciality.currentCharacterSpeciality.Deactivate();
		}
		else
		{
			characterSpeciality.Activate();
		}
	}
	
	void Start ()
	{
		livesController = FindObjectOfType<LivesController>();

		EventDelegateCreator eventDelegateCreator = FindObjectOfType<EventDelegateCreator>();
		selectCharacterDelegate = eventDelegateCreator.GetEventDelegate("select_character");
		buyCharacterDelegate = eventDelegateCreator.GetEventDelegate("buy_character");

		currentCharacterIndex = SaveGame.instance.LoadKeyValueInt("currentCharacterIndex");
		currentCharacter = GetCharacterByIndex(currentCharacterIndex);

		// A saved character that is not bought falls back to the first one.
		if (!IsCharacterBought(currentCharacterIndex))
		{
			currentCharacterIndex = 0;
			currentCharacter = GetCharacterByIndex(currentCharacterIndex);
		}

		ActivateCharacterSpeciality();

		StartCoroutine(WaitLevelControllerReady());
	}

	IEnumerator WaitLevelControllerReady()
	{
		// Polls every frame, because IsCharacterRevealed reads LevelController's current level,
		// which is only set in its Start.
		while (!LevelController.instance.started)
			yield return null;

		unboughtCharactersBasic = GenerateUnBoughtCharacters(true, false);
		unboughtCharactersSpecial = GenerateUnBoughtCharacters(false, true);

		started = true;
	}

	public GameCharacter[] GameCharacters()
	{
		return gameCharacters;
	}

	public GameCharacter GetCharacterByIndex(int index)
	{
		// Fast path when the array slot already carries that uniqueIndex; otherwise it scans and
		// returns null if nothing matches. For example, with uniqueIndexes 0, 2, 1, asking for 1
		// finds 2 in slot 1, so it scans and returns the third child. The index must still be
		// inside the array bounds for this first check.
		if (gameCharacters[index].uniqueIndex == index)
			return gameCharacters[index];

		foreach (GameCharacter gameCharacter in gameCharacters)
		{
			if (gameCharacter.uniqueIndex == index)
				return gameCharacter;
		}

		return null;
	}

	public bool IsCharacterBought(int characterIndex)
	{
		return GetCharacterByIndex(characterIndex).CharacterBought();
	}

	public GameObject GetCurrentCharacter()
	{
		return GetCharacterByIndex(currentCharacterIndex).characterObject;
	}

	public GameCharacter GetCurrentGameCharacter()
	{
		return currentCharacter;
	}

	public int GetCurrentCharacterIndex()
	{
		return currentCharacterIndex;
	}
	
	public void SelectCharacterByIndex(int characterIndex)
	{
		// Only the index is set here. SelectCharacter assigns currentCharacter after this returns,
		// so "select_character" listeners still get the previous character from
		// GetCurrentGameCharacter.
		currentCharacterIndex = characterIndex;
		SaveGame.instance.SetKeyValue("currentCharacterIndex", characterIndex);

		ActivateCharacterSpeciality();
		selectCharacterDelegate.DispatchEvent();
	}

	public void SelectCharacter(GameCharacter gameCharacter)
	{
		SelectCharacterByIndex(gameCharacter.uniqueIndex);
		currentCharacter = gameCharacter;
	}

	public int GetPrice(int characterIndex)
	{
		return GetCharacterByIndex(characterIndex).ActualPrice();
	}

	public void BuyCharacterFreeByIndex(int characterIndex)
	{
		GameCharacter gameCharacter = GetCharacterByIndex(characterIndex);
		BuyCharacterFree(gameCharacter);
	}

	public void BuyCharacterFree(GameCharacter gameCharacter)
	{
		// An already-owned character returns early, so no purchase event or analytics is sent
		// twice.
		if (gameCharacter.CharacterBought())
		{
			return;
		}

		HandleCharacterPurchase(gameCharacter);

		AnalyticsController.instance.CustomEvent("buy_character_free", new Dictionary<string, object>
		{
			{"character_index", gameCharacter.uniqueIndex},
			{"diamonds", livesController.GetAmount()},
		});
	}

	public bool BuyCharacter(int characterIndex)
	{
		GameCharacter gameCharacter = GetCharacterByIndex(characterIndex);
		int price = GetCharacterByIndex(characterIndex).ActualPrice();

		// Needs enough balance and the character not already owned. For example, holding 2500 with
		// a price of 2000 deducts the price, leaves 500 (the balance reported to analytics) and
		// returns true. Holding 1500 returns false and changes nothing.
		if (livesController.GetAmount() >= price && !IsCharacterBought(characterIndex))
		{
			livesController.AddAmount(-price);
			HandleCharacterPurchase(gameCharacter);

			AnalyticsController.instance.CustomEvent("buy_character", new Dictionary<string, object>
			{
				{"character_index", characterIndex},
				{"diamonds", livesController.GetAmount()},
				{"current_level_index", LevelController.instance.totalLevelsCompleted},
				{"times_launched", ApplicationController.instance.GetTimesPlayed()},
				{"time_played", TimedAnalytics.instance.totalSecondsPlayed},
				{"games_played", GameController.instance.gamesPlayed},
			});

			return true;
		}

		return false;

	}

	void HandleCharacterPurchase(GameCharacter gameCharacter)
	{
		int index = gameCharacter.uniqueIndex;
		SetPurchased(index);
		lastBoughtCharacterIndex = index;

		// Removes the character from the list matching its type. If it is absent, for example
		// because it is unrevealed or the lists are not built yet, the list stays unchanged.
		if (gameCharacter.isSpecialCharacter)
			unboughtCharactersSpecial.Remove(gameCharacter);
		else
			unboughtCharactersBasic.Remove(gameCharacter);

		buyCharacterDelegate.DispatchEvent();
	}

	void SetPurchased(int characterIndex)
	{
		GetCharacterByIndex(characterIndex).BuyCharacter();
	}

	public int GetLastBoughtCharacterIndex()
	{
		return lastBoughtCharacterIndex;
	}

	public bool IsCharacterRevealed(int characterIndex)
	{
		GameCharacter gameCharacter = GetCharacterByIndex(characterIndex);

		// A character is revealed once the current level index reaches unlockLevel - 1. For
		// example, unlockLevel 5 is hidden at index 3 and revealed at index 4.
		if (LevelController.instance.GetCurrentLevelObject().levelIndex < gameCharacter.unlockLevel - 1)
			return false;

		return true;
	}
	
	public GameCharacter[] GetUnboughtCharactersBasic()
	{
		// Returns a copy, so callers cannot change the cached list.
		return unboughtCharactersBasic.ToArray();
	}

	public GameCharacter[] GetUnboughtCharactersSpecial()
	{
		return unboughtCharactersSpecial.ToArray();
	}

	List<GameCharacter> GenerateUnBoughtCharacters(bool includeNormal, bool includeSpecial)
	{
		List<GameCharacter> returnCharacterList = new List<GameCharacter>();

		foreach (GameCharacter gameCharacter in gameCharacters)
		{
			// The two flags filter by type, and if both are false nothing is returned.
			if (!includeNormal && !gameCharacter.isSpecialCharacter)
				continue;

			if (!includeSpecial && gameCharacter.isSpecialCharacter)
				continue;

			if (!IsCharacterRevealed(gameCharacter.uniqueIndex))
				continue;

			if (!gameCharacter.CharacterBought())
				returnCharacterList.Add(gameCharacter);
		}

		return returnCharacterList;
	}
}
