/*
 * Makes a mesh tile flash by fading its material color back and forth between two colors while it
 * is visible. Hazard tiles use fixed reds, and other tiles use two random colors. Each tile picks
 * one random fade duration between flashTimeMin and flashTimeMax. A coroutine started by
 * OnBecameVisible runs the fade until OnBecameInvisible clears isVisible. Timer and direction are
 * kept between runs, so the fade resumes where it stopped.
 */
using UnityEngine;
using System.Collections;

public class DiscoTile : MonoBehaviour {
	
	public bool isHazard;
	
	public float flashTimeMin = 0.5f;
	public float flashTimeMax = 2f;
	
	bool isVisible;
	
	Material material;
	
	Color fromColor;
	Color toColor;
	
	float timer;
	float timerTo;
	
	bool fadingToColor = true;
	
	void Start () {
		// Reading .material gives this renderer its own material instance, so color changes don't
		// affect other tiles.
		material = GetComponent <MeshRenderer> ().material;
		
		if (isHazard) {
			fromColor = Color.red;
			toColor = new Color(0.75f, 0f, 0);
		}
		else {
			fromColor = new Color(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f));
			toColor = new Color(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f));
		}
	
		material.color = fromColor;
		
		timerTo = Random.Range (flashTimeMin, flashTimeMax);
	}
	
	void OnBecameVisible () {
		isVisible = true;
		
		StartCoroutine (Flash ());
	}
	
	void OnBecameInvisible () {
		isVisible = false;
	}
	
	void OnDestroy () {
		StopAllCoroutines ();
	}
	
	IEnumerator Flash () {
		// Starts from the current color, so a resumed fade continues from where it stopped instead
		// of jumping.
		Color startColor = material.color;
		Color destinationColor = Color.white;
		
		if (fadingToColor) {
			destinationColor = toColor;
		} else {
			destinationColor = fromColor;
		}
		
		while (isVisible) {
			material.color = Color.Lerp (startColor, destinationColor, timer / timerTo);
			
			timer += Time.deltaTime;
			
			if (timer >= timerTo) {
				// Start new transfade
				timer = 0;
				fadingToColor = !fadingToColor;
				
				startColor = material.color;
				
				if (fadingToColor) {
					destinationColor = toColor;
				}
				else {
					destinationColor = fromColor;
				}
			}
			
			yield return null;
		}
	}
}
