/*
 * Holds the game's economy values as mutable static ints. GameCharacter reads basicCharacterPrice
 * in Awake, so changing that value only affects characters that wake afterwards.
 */
using UnityEngine;

public class CurrencyAmounts : MonoBehaviour
{
    public static int initialLives = 500;

    public static int sonySpecial = 3000;

    public static int livesFromDailyGift = 300;
    public static int livesFromDailyGiftFirstTime = 1000;
    public static int currencyRequiredForPrize = 1000;
    public static int livesFromNoPlayNotification = 300;

    public static int livesFromOffer = 300;
    public static int livesFromAd = 250;
    public static int[] livesFromPurchases = new int[]{5000, 12500, 35000};

    public static int livesFromSharing = 200;

    public static int shareCharacterScreenshot = 100;

    public static int levelCost = 10000;
	public static int basicCharacterPrice = 2000;
}
