/*
 * Gives an optional cloud a slow rightward velocity at start and writes the assigned
 * FreeParallax's Speed every frame. Both references may be left unset.
 */
using UnityEngine;

public class FreeParallaxDemo : MonoBehaviour
{
	public FreeParallax parallax;
	public GameObject cloud;
	 
	void Start()
	{
		if(cloud != null)
			cloud.GetComponent<Rigidbody2D>().velocity = new Vector2(0.1f, 0);
	}
	
	void Update()
	{
		if (parallax != null)
		{
			if (Input.GetKey(KeyCode.LeftArrow))
			{
				parallax.Speed = 15;
			}
			else if(Input.GetKey(KeyCode.RightArrow))
			{
				parallax.Speed = -15;
			}
			else
			{
				parallax.Speed = 0;
			}


			parallax.Speed = 15;
		}
	}
}
