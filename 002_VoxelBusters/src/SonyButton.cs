using UnityEngine;
using UnityEngine.UI;

public class SonyButton : MonoBehaviour 
{
	bool sonyUsed = false;

	void Awake () 
	{
		// The saved flag keeps the bonus one-time across sessions.
		if(SaveGame.instance.LoadKeyValueInt("sonyUsed", 0) == 1)
			sonyUsed = true;

		//example: "Sony Xperia T", "Sony Xperia T3"
		bool sonyDevice = false;
		// Upper-cased so "Sony Xperia T" matches regardless of case.
		string device = SystemInfo.deviceModel.ToUpper();
		
		if(device.IndexOf("SONY") != -1)
			sonyDevice = true;

		//for testing we show it in debug mode
		if(!sonyDevice && !Debug.isDebugBuild)
		{
			Destroy(gameObject);
			return;
		}


		if(Debug.isDebugBuild)
			GetComponentInChildren<Text>().text += " (DEBUG)";

		if(sonyUsed)
			Destroy(gameObject);
	}

	public void ClickButton()
	{
		//if already used - shouldnt happen since it gets destroyed
		if(sonyUsed)
			return;

		sonyUsed = true;

		// The flag is saved before the lives are granted.
		SaveGame.instance.SetKeyValue("sonyUsed", 1);

		LivesController.instance.AddAmount(CurrencyAmounts.sonySpecial, true);

		this.gameObject.SetActive(false);
	}

}
