/*
 * A component whose Start and Update methods do nothing.
 */
using UnityEngine;

public class DeathExplosion : MonoBehaviour {
	
	void Start () {
		
	}
	
	void Update () {
		
	}
}
