/*
 * Keeps three background quads that scroll with the current character at a reduced rate, moving
 * the far quad to the near side so the backdrop never runs out. Awake collects the child
 * MeshRenderers and sizes them to the camera aspect. A start_game event lays the quads out along x
 * or y, depending on the level's endlessScrollingX flag, and starts Scroller, which runs while
 * GameController reports the game started. A stop_playing event restores the resting row and hides
 * the outer two quads. List order is spatial order: index 0 is the lowest or leftmost quad and
 * index 2 the highest or rightmost.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class BackgroundImage : MonoBehaviour {
	public static BackgroundImage instance;

    private MeshRenderer meshRenderer;


	private bool endlessScrollX = false;

    private Vector3 originalPosition;

    /// <summary>
    /// Uniform scale before the aspect multiply; an aspect of 16/9 (about 1.778) gives about 22.2
    /// on every axis.
    /// </summary>
    private float baseScale = 12.489f;

	public float scrollFactorX = 5f;
	public float scrollFactorY = 5f;
	/// <summary>
	/// Every method uses indices 0 to 2, so at least three renderers must end up here. Entries set
	/// in the inspector stay ahead of the ones Awake appends.
	/// </summary>
	public List<MeshRenderer> backgrounds = new List<MeshRenderer>();

	// Use this for initialization
	void Awake () {
		instance = this;

		Vector3 newScale = Vector3.one * baseScale * Camera.main.aspect;
		Debug.Log("Setting background image scale to "  + newScale);

		// The true argument includes inactive children, and the result also includes this object's
		// own renderer if it has one. Hierarchy order decides which quad becomes index 0, 1 and 2.
		foreach(MeshRenderer r in GetComponentsInChildren<MeshRenderer>(true))
		{
			backgrounds.Add(r);
		}

		backgrounds[0].transform.localScale = newScale;
		backgrounds[1].transform.localScale = newScale;
		backgrounds[2].transform.localScale = newScale;

        originalPosition = transform.localPosition;
        // Reusing the stop handler gives the starting state: horizontal row, root at its scene
        // position, outer quads hidden.
        StopPlayingCallback();
	}
	
	void Start () {
		EventDelegateCreator.instance.GetEventDelegate("start_game").Register(StartGameCallback, -1);
		EventDelegateCreator.instance.GetEventDelegate("stop_playing").Register(StopPlayingCallback, -1);
    }

    public void SetImage(Sprite newSprite)
    {
        backgrounds[0].material.mainTexture = newSprite.texture;
        backgrounds[1].material.mainTexture = newSprite.texture;
        backgrounds[2].material.mainTexture = newSprite.texture;
    }


	private IEnumerator Scroller()
	{

        // The character's start position is read only after the world starts, so every delta
        // measures from where the round begins.
        while (!WorldController.instance.WorldStarted())
        {
            yield return null;
        }

        float originalX = LimbController.currentLimbController.transform.position.x;
        float originalY = LimbController.currentLimbController.transform.position.y;

        // The recycle window spans one quad width either side of the centre. With width 22.2 it is
        // -22.2 to 22.2; once the offset passes 22.2, one quad moves across and the window becomes
        // 0 to 44.4.
        float maxX = backgrounds[0].transform.localScale.x;
        float minX = -maxX;

        float changePosition = backgrounds[0].transform.localScale.x;


        while (GameController.instance.IsGameStarted())
        {


            float currentY = LimbController.currentLimbController.transform.position.y;
            Vector3 newPosition = transform.localPosition;
            // Dividing gives parallax. With factor 5, a character 10 units below its start gives
            // deltaY 2, so the backdrop rises 2 units.
            float deltaY = (originalY - currentY) / scrollFactorY;
            newPosition.y = deltaY;



            if (!endlessScrollX)
            {

                // In vertical mode minX and maxX bound the y offset. Only one quad moves per
                // frame, so a jump wider than a quad takes several frames to catch up.
                if(deltaY > maxX)
                {
                    Vector3 leftmostPosition = backgrounds[0].transform.localPosition;
                    leftmostPosition.y -= changePosition;

                    MeshRenderer rightMost = backgrounds[2];
                    backgrounds.RemoveAt(2);
                    backgrounds.Insert(0, rightMost);

                    // The top quad goes one width below the bottom one and is inserted at index 0,
                    // so index order still matches position.
                    rightMost.transform.localPosition = leftmostPosition;

                    minX += changePosition;
                    maxX += changePosition;
                } else if( deltaY < minX)
                {
                    Vector3 rightmostPosition = backgrounds[2].transform.localPosition;
                    rightmostPosition.y += changePosition;

                    MeshRenderer leftmost = backgrounds[0];
                    backgrounds.RemoveAt(0);
                    backgrounds.Insert(2, leftmost);

                    leftmost.transform.localPosition = rightmostPosition;
                    minX -= changePosition;
                    maxX -= changePosition;
                }

            }
            else
            {

                // Horizontal mode tiles only along x, so the vertical offset is clamped to ±4
                // instead of recycled.
                if (newPosition.y > 4f)
                {
                    newPosition.y = 4f;
                }
                else
                if (newPosition.y < -4f)
                {
                    newPosition.y = -4f;
                }

            }

            transform.localPosition = newPosition;


            // Vertical mode is done for this frame. Horizontal mode also tracks x and runs the
            // same recycling on x before yielding.
            if (!endlessScrollX)
            {
                yield return null;
            }
            else
            {


                float currentX = LimbController.currentLimbController.transform.position.x;
                newPosition = transform.localPosition;
                float deltaX = (originalX - currentX) / scrollFactorX;
                newPosition.x = deltaX;
                transform.localPosition = newPosition;

                // Same shift as the vertical branch, applied to x; index 0 stays the leftmost
                // quad.
                if (deltaX > maxX)
                {
                    Vector3 leftmostPosition = backgrounds[0].transform.localPosition;
                    leftmostPosition.x -= changePosition;

                    MeshRenderer rightMost = backgrounds[2];
                    backgrounds.RemoveAt(2);
                    backgrounds.Insert(0, rightMost);

                    rightMost.transform.localPosition = leftmostPosition;

                    minX += changePosition;
                    maxX += changePosition;
                } else if (deltaX < minX)
                {
                    Vector3 rightmostPosition = backgrounds[2].transform.localPosition;
                    rightmostPosition.x += changePosition;

                    MeshRenderer leftmost = backgrounds[0];
                    backgrounds.RemoveAt(0);
                    backgrounds.Insert(2, leftmost);

                    leftmost.transform.localPosition = rightmostPosition;
                    minX -= changePosition;
                    maxX -= changePosition;
                }


                yield return null;
            }

        }

    }

public void StartGameCallback()
	{
		backgrounds[0].gameObject.SetActive(true);
		backgrounds[2].gameObject.SetActive(true);

		int currentLevelIndex = JSONLevelGenerator.instance.currentJsonIndex;
		// The list is indexed by the current level's JSON index, so each level needs an entry.
		if(JSONLevelGenerator.instance.endlessScrollingX[currentLevelIndex])
		{
			endlessScrollX = true;
		}
		else
		{
			endlessScrollX = false;
		}


		float widthX = backgrounds[0].transform.localScale.x;

		// Correct background positions for the scroll direction
		if(endlessScrollX)
		{
			backgrounds[0].transform.localPosition = new Vector3(-widthX,0,0);
			backgrounds[1].transform.localPosition = new Vector3(0,0,0);
			backgrounds[2].transform.localPosition = new Vector3(widthX,0,0);
		}
		else
		{
			// The vertical layout stacks the quads along y, shifted slightly left by 0.3.
			backgrounds[0].transform.localPosition = new Vector3(-0.3f,-widthX,0);
			backgrounds[1].transform.localPosition = new Vector3(-0.3f,0,0);
			backgrounds[2].transform.localPosition = new Vector3(-0.3f,widthX,0);
		}


		// A new Scroller starts on each start_game and ends itself once IsGameStarted turns false.
		StartCoroutine(Scroller());
	}

	public void StopPlayingCallback()
	{
        // Reset position
        transform.localPosition = originalPosition;

        // Reset background positions
        float widthX = backgrounds[0].transform.localScale.x;
        backgrounds[0].transform.localPosition = new Vector3(-widthX, 0, 0);
        backgrounds[1].transform.localPosition = new Vector3(0, 0, 0);
        backgrounds[2].transform.localPosition = new Vector3(widthX, 0, 0);

        // Deactivate background gameobjects to get rid of white line problems
        backgrounds[0].gameObject.SetActive(false);
        backgrounds[2].gameObject.SetActive(false);
    }

}
