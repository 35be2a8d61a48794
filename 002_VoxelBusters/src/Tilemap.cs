/*
 * Stores a background sprite and inspector-assigned prefab arrays grouped by tile role, such as
 * ground, hazards, pickables and traps, with no logic of its own, so other code must read these
 * fields.
 */
using UnityEngine;

public class Tilemap : MonoBehaviour {
	public Sprite backgroundSprite;
	public GameObject[] hazardVariations;
	public GameObject[] decorVariations;
	public GameObject[] fillerVariations;
	public GameObject[] groundVariations;
	public GameObject[] groundTopVariations;
	public GameObject[] hazardFillerVariations;
	public GameObject[] pickableVariations;
	public GameObject[] blinkerVariations;
	public GameObject[] flameSwordVariations;
	public GameObject[] bulletLauncherVariations;
	public GameObject[] crusherVariations;
	public GameObject[] laserCannonVariations;
	public GameObject[] specialVariations;
}
