/*
 * Keeps this mesh's material texture offset matched to the shared TextureOffset.offset every frame
 * while the renderer is visible, optionally holding the material's own Y offset.
 */
using UnityEngine;


public class TextureMover : MonoBehaviour
{
	private Material material;
	public bool useOnlyX = false;

	void Awake ()
	{
		if(!this.isActiveAndEnabled)
			Destroy (this);
	}

	// Use this for initialization
	void Start () {
		material = GetComponent<MeshRenderer> ().material;
	}

	void OnBecameVisible ()
	{
		StartCoroutine (OffsetChanger ());
	}

	System.Collections.IEnumerator OffsetChanger ()
	{
		if(useOnlyX)
		{
			// Read each time the renderer becomes visible; only X follows the shared offset, so Y
			// stays fixed.
			float originalY = material.mainTextureOffset.y;

			while (true) {
				Vector2 newOffset = TextureOffset.offset;

				newOffset.y = originalY;

				material.mainTextureOffset = newOffset;
				
				yield return null;
			}
		}
		else
		{
			while (true) {
				material.mainTextureOffset = TextureOffset.offset;
				
				yield return null;
			}
		}
	}
	
	void OnBecameInvisible ()
	{
		StopAllCoroutines ();
	}
}
