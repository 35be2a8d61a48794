/*
 * Rewires the attached Button's click on each enable: after a win it starts the next level, or
 * restarts if the selected level has none; after a loss it restarts.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class DynamicPlayButton : MonoBehaviour
{

    private Button button;

	void Awake ()
	{
		button = GetComponent<Button>();
	}

    void OnEnable()
    {
        // Skips rewiring when no GameController exists yet, leaving earlier listeners in place.
        if (GameController.instance == null)
        {
            return;
        }
        if (GameController.instance.lastGameWon)
        {
            PlayerWinCallback();
        }
        else
        {
            PlayerLooseCallback();
        }
    }

    public void PlayerLooseCallback()
    {
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(GameController.instance.RestartGame);
    }

    public void PlayerWinCallback()
    {
        // Clearing first keeps one click from firing both actions.
        button.onClick.RemoveAllListeners();
        if (LevelController.instance.GetSelectedLevelObject().nextLevelObject == null)
        {
            button.onClick.AddListener(GameController.instance.RestartGame);
        }
        else
        {
            button.onClick.AddListener(GameController.instance.StartNextLevel);
        }
    }
}
