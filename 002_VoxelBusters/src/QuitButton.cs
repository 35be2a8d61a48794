/*
 * Public entry point that closes the application through Application.Quit.
 */
using UnityEngine;

public class QuitButton: MonoBehaviour {
	
	public void QuitGame() {
		Application.Quit();
	}
}
