/*
 * Drives a prize button whose fill bar tracks a followed currency against the amount a prize
 * needs. On its first enable a coroutine waits for the characters controller and the currency's
 * change delegate, then registers for currency changes and character purchases and marks itself
 * started. Each refresh clamps the currency, sets the fill and, once full, enables the button and
 * plays its bounce. The object deactivates itself once no unbought characters remain.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class WinPrizeBarButton : MonoBehaviour
{
	public Image fillBarImage;

	Button prizeButton;

	public UIScreen prizeScreen;
	Animation buttonAnimation;

	public Currency currencyToFollow;

	public bool started;

	RawImage prizeButtonIcon;

	//ONE SHOT
	private bool enabledOnce = false;

	IEnumerator WaitCurrency()
	{
		while(CharactersController.instance == null || !CharactersController.instance.started)
			yield return null;
		while(currencyToFollow.GetCurrencyChangedDelegate() == null)
			yield return null;
		currencyToFollow.GetCurrencyChangedDelegate().Register(CurrencyChangedCallback);
		// Takes the second Animation among the children, inactive ones included, so at least two
		// must exist.
		buttonAnimation = GetComponentsInChildren<Animation>(true)[1];
		started = true;

		//Check if it needs destroying
		FindObjectOfType<EventDelegateCreator>().GetEventDelegate("buy_character").Register(DestroyIfNoCharacters);

		DestroyIfNoCharacters();

		UpdateUI();
	}

	void DestroyIfNoCharacters()
	{
		var unboughtChars = CharactersController.instance.GetUnboughtCharactersBasic();

		if(unboughtChars.Length == 0)
		{
			FindObjectOfType<EventDelegateCreator>().GetEventDelegate("buy_character").Unregister(DestroyIfNoCharacters);
			currencyToFollow.GetCurrencyChangedDelegate().Unregister(CurrencyChangedCallback);
			gameObject.SetActive(false);
		}
	}

	void OnEnable()
	{
		if(gameObject.activeInHierarchy && !enabledOnce)
		{
			enabledOnce = true;
			prizeButton = GetComponentInChildren<Button>();
			prizeButtonIcon = GetComponentInChildren<RawImage>();
			StartCoroutine(WaitCurrency());
		}
		else
		{
			// Later enables only refresh; if the start has not finished, UpdateUI restarts the
			// wait coroutine.
			UpdateUI();
		}
	}

	public void CurrencyChangedCallback()
	{
		if(gameObject.activeInHierarchy)
			UpdateUI();
	}

	void UpdateUI()
	{
		if(!started)
		{
			StartCoroutine(WaitCurrency());
			return;
		}

		float currencyAmt = currencyToFollow.GetAmount();
		// With 50 required and 80 held, the amount clamps to 50 and the fill is 1.
		if(currencyAmt > CurrencyAmounts.currencyRequiredForPrize)
			currencyAmt = CurrencyAmounts.currencyRequiredForPrize;
		float fillAmount = currencyAmt/CurrencyAmounts.currencyRequiredForPrize;

		fillBarImage.fillAmount = fillAmount;

		if(fillAmount >= 1)
		{
			prizeButtonIcon.color = Color.white;
			prizeButton.interactable = true;

			buttonAnimation.Play("Heart Bounce");
		}
		else
		{
			prizeButtonIcon.color = new Color(0.7f, 0.7f, 0.7f, 1);
			prizeButton.interactable = false;
			buttonAnimation.Stop();
			prizeButton.transform.localScale = Vector3.one;
		}
	}

	public void ClickPrizeButton()
	{
		UIController.instance.SwitchScreen(prizeScreen);
	}
}
