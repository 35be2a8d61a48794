/*
 * Describes one selectable character: its uniqueIndex, display data, type, price and ownership.
 * Awake derives the actual price, which is the special price, 0 for a free character or the shared
 * basic price. It then restores ownership from initiallyBought or the "character_<index>" save
 * key. BuyCharacter sets and saves ownership. A static count of owned characters rises on restore
 * or purchase and falls on destroy.
 */
using UnityEngine;

public class GameCharacter : MonoBehaviour
{
	public int uniqueIndex;

	public GameObject characterObject;
	public Sprite displayImage;

	public string characterName;
	public string description;

	public bool isSpecialCharacter;
	public int specialCharacterPrice;
	int actualPrice;
	public int ActualPrice()
	{
		return actualPrice;
	}

	public bool isFreeCharacter;

	public bool isIap;
	string priceString;
	public string GetPriceString()
	{
		return priceString;
	}
	public void SetPriceString(string newPriceString)
	{
		priceString = newPriceString;
	}
	
	public bool initiallyBought;
	public bool characterBought;

	public int unlockLevel;

	/// <summary>
	/// Static; the owned characters of a scene leave the count when it unloads, so a reload counts
	/// them once.
	/// </summary>
	public static int charactersBoughtTotal;

	void Awake()
	{
		if (isSpecialCharacter)
			actualPrice = specialCharacterPrice;
		else
		{
			if (isFreeCharacter)
				actualPrice = 0;
			else
				actualPrice = CurrencyAmounts.basicCharacterPrice;
		}

		// When initiallyBought is false, reading a missing key also makes SaveGame write 0 under
		// it.
		if (initiallyBought || FindObjectOfType<SaveGame>().LoadKeyValueInt("character_" + uniqueIndex) == 1)
		{
			characterBought = true;
			charactersBoughtTotal++;
		}
	}

	void OnDestroy()
	{
		if (characterBought)
			charactersBoughtTotal--;
	}

	public void BuyCharacter()
	{
		characterBought = true;
		FindObjectOfType<SaveGame>().SetKeyValue("character_" + uniqueIndex, 1);
		charactersBoughtTotal++;
	}
	
	public bool CharacterBought()
	{
		return characterBought;
	}
}
