/*
 * Shows the account's players as buttons in a content panel and passes the choice to the
 * registration and mathlab components on the same GameObject. ShowPickPlayerPanel runs from Start
 * or from the registration's ShowPickPlayerScreen event; it rebuilds the list and highlights the
 * current player's button. Picking a player logs in that player if needed and opens the mathlab
 * panel, while the trailing new-player button starts registration instead.
 */
using System.Collections.Generic;
using Syranex.Core.Entities;
using UnityEngine;
using UnityEngine.UI;

public class SyranexPickPlayer : MonoBehaviour
{
	/// <summary>
	/// Button prefab whose direct children named PlayerName and Grade hold Text components.
	/// </summary>
	public GameObject PickPlayerPrefab;
	public GameObject NewPlayerPrefab;
	public GameObject PickPlayerPanel;

	public GameObject ContentPanel;

	public GameObject ClosePanelButton;

	/// <summary>
	/// Set in Start, before the event subscription that lets other code open this panel.
	/// </summary>
	private SyranexRegistration _registration;

	// Use this for initialization
	private void Start ()
	{
		_registration = GetComponent<SyranexRegistration>();
		_registration.GetUserRegistration().ShowPickPlayerScreen += ShowPickPlayerPanel;
		if (PickPlayerPanel.activeSelf)
		{
			// A panel left active in the scene would otherwise show no buttons until the event
			// fires.
			ShowPickPlayerPanel(true);
		}
	}

	public void ShowPickPlayerPanel(bool cameFromMathlab)
	{
		Debug.Log("Show pick player panel: " + PickPlayerPanel);
		_registration.RegisterUserPanel.SetActive(false);
        _registration.SetCameFromMathlab(cameFromMathlab);
		PickPlayerPanel.SetActive(true);

		ClosePanelButton.SetActive(cameFromMathlab);

		//Clear list
		for (int i = 0; i < ContentPanel.transform.childCount; i++)
		{
			// Destroy is deferred to the end of the frame, so childCount does not change during
			// this loop. The new buttons are appended after old ones that still exist.
			Destroy(ContentPanel.transform.GetChild(i).gameObject);
		}
        
		List<Player> players = _registration.GetUserRegistration().GetUsersPlayers();
		foreach (var player in players)
		{
			InstantiatePickPlayerButton(player.id, player.Nickname, player.Grade);
		}

		GameObject newPlayerButton = Instantiate(NewPlayerPrefab);
		newPlayerButton.transform.SetParent(ContentPanel.transform);
		// SetParent keeps world scale by default, so the scale is reset to 1 to fit the content
		// layout.
		newPlayerButton.transform.localScale = new Vector3(1, 1, 1);

		newPlayerButton.GetComponent<Button>().onClick.AddListener(() => {NewPlayer();});
	}

	private bool MatchingPlayerId(string id)
	{
		try {
			// Any exception from the lookup counts as no match, so no button is highlighted.
			return _registration.GetUserRegistration().GetPlayerId().Equals(id);
		}
		catch {
			return false;
		}
	}

	private void InstantiatePickPlayerButton(string id, string name, int grade)
	{

		GameObject newButton = Instantiate(PickPlayerPrefab);
		newButton.transform.SetParent(ContentPanel.transform);
		newButton.transform.localScale = new Vector3(1, 1, 1);

		Button btn = newButton.GetComponent<Button>();

		btn.onClick.AddListener(() => {SelectPlayer(id);});

		if (MatchingPlayerId(id)) {
			// The current player's button uses its pressed colour as its normal colour to mark it
			// as selected.
			ColorBlock cb = new ColorBlock();
			cb.colorMultiplier 		= btn.colors.colorMultiplier;
			cb.disabledColor 		= btn.colors.disabledColor;
			cb.fadeDuration 		= btn.colors.fadeDuration;
			cb.highlightedColor 	= btn.colors.highlightedColor;
			cb.normalColor 			= btn.colors.pressedColor;
			cb.pressedColor 		= btn.colors.pressedColor;
			btn.colors = cb;
		}

		for (int m = 0; m < newButton.transform.childCount; m++)
		{
			Transform child = newButton.transform.GetChild(m);
			if (child.name.Equals("PlayerName"))
			{
				child.GetComponent<Text>().text = SyranexRegistration.CapitalizeFirstLetter(name);
			}
			else if (child.name.Equals("Grade")) {
				child.GetComponent<Text>().text = "Grade " + grade;
			}
		}
		
	}

	public void SelectPlayer(string id)
	{
		SyranexAudioManager.Instance.Play("buttonclick");

		GetComponent<SyranexMathlab>().SetPlayerGrade(-1);

		// Picking the player who is already logged in skips a new login.
		if (!MatchingPlayerId(id))
			_registration.GetUserRegistration().LoginWithPlayer(id);

		if (_registration.GetCameFromMathlab())
		{
			PickPlayerPanel.SetActive(false);
			GetComponent<SyranexMathlab>().ShowMathlabPanel();
		}

		else
		{
			PickPlayerPanel.SetActive(false);
			GetComponent<SyranexMathlab>().ShowMathlabPanel();
		}
	}

	public void NewPlayer()
	{
		SyranexAudioManager.Instance.Play("buttonclick");

		GetComponent<SyranexMathlab>().SetPlayerGrade(-1);

		PickPlayerPanel.SetActive(false);
		// Passes control to SyranexRegistration's new-player flow.
		_registration.StartCreatingNewPlayer();
	}

	public void ClosePanel() {
		SyranexAudioManager.Instance.Play("buttonclick");
        PickPlayerPanel.SetActive(false);
        // Returns to mathlab without changing the logged-in player.
        GetComponent<SyranexMathlab>().ShowMathlabPanel();
	}
}
