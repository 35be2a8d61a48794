/*
 * Shows the application version in the Text on the same GameObject when it wakes.
 */
using UnityEngine;
using UnityEngine.UI;

public class VersionNumberText : MonoBehaviour {
	void Awake () {
        GetComponent<Text>().text = Application.version;
	}
}
