/*
 * Re-sends pointer events to the first Button hit under a press, so the button still reacts when
 * this object receives the events, for example inside a scroll area.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DragWatcher : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler {
	Button targetButton;

	public void OnPointerDown (PointerEventData eventData) {
		List<RaycastResult> raycastResultList = new List<RaycastResult> ();

		// The first Button in the event system's raycast results becomes the target.
		EventSystem.current.RaycastAll (eventData, raycastResultList);

		foreach (RaycastResult raycastResult in raycastResultList) {
			Button resultButton = raycastResult.gameObject.GetComponent<Button> ();

			if (resultButton != null) {
				targetButton = resultButton;
				break;
			}
		}

		// Enter and down are sent so the button shows its pressed state.
		if (targetButton != null) {
			ExecuteEvents.Execute (targetButton.gameObject, eventData, ExecuteEvents.pointerEnterHandler);
			ExecuteEvents.Execute (targetButton.gameObject, eventData, ExecuteEvents.pointerDownHandler);
		}
	}

	/// <summary>
	/// Click is sent before up on release, and the target is cleared afterward.
	/// </summary>
	public void OnPointerUp (PointerEventData eventData) {
		if (targetButton != null) {
			ExecuteEvents.Execute (targetButton.gameObject, eventData, ExecuteEvents.pointerClickHandler);
			ExecuteEvents.Execute (targetButton.gameObject, eventData, ExecuteEvents.pointerUpHandler);

			// Cleared so a later press that hits no button clicks nothing.
			targetButton = null;
		}
	}

	/// <summary>
	/// Starting a drag cancels the press. The button gets exit and up but no click, so scrolling
	/// never triggers it.
	/// </summary>
	public void OnBeginDrag (PointerEventData eventData) {
		if (targetButton) {
			ExecuteEvents.Execute (targetButton.gameObject, eventData, ExecuteEvents.pointerExitHandler);
			ExecuteEvents.Execute (targetButton.gameObject, eventData, ExecuteEvents.pointerUpHandler);

			targetButton = null;
		}
	}
}
