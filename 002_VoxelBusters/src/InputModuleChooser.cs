/*
 * Removes the StandaloneInputModule on this object when Start runs.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class InputModuleChooser: MonoBehaviour {

	private void Start() {
		Destroy(GetComponent<StandaloneInputModule>());
	}
	
	private void Update() {
	}
}
