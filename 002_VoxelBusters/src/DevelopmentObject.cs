/*
 * Destroys its whole GameObject on Awake in release builds unless forceEnable is checked.
 */
using UnityEngine;

public class DevelopmentObject : MonoBehaviour {
	public bool forceEnable;
	void Awake(){
		if (!Debug.isDebugBuild && !forceEnable) {
			Destroy (this.gameObject);
		}
	}
}
