using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base of the menu's toggle buttons: finds the sound controller and swaps the button's icon.
/// </summary>
public class UIButton : MonoBehaviour
{
	protected SoundController soundController;

	protected virtual void Awake()
	{
		soundController = FindObjectOfType<SoundController>();
	}

	protected virtual void OnEnable()
	{
	}

	/// <summary>
	/// The icon is the button's own image, or its first child image when it has none.
	/// </summary>
	public void SetIcon(Sprite icon)
	{
		GetComponentInChildren<Image>(true).sprite = icon;
	}
}
