/*
 * Removes children of a scroll content object once they have scrolled above the screen. On each
 * frame where a tracked count differs from the real child count, it moves that count one step. It
 * then finds the first active child at or below the top of the screen and destroys all but two of
 * the children before it. A raycast helper reports which direct child sits at a given screen
 * height.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class DisableOffscreenChildren : MonoBehaviour 
{
	private RectTransform rectTransform;
	[SerializeField]
	private ScrollRect scrollRect;

	private int lastChildNum = 0;
	private float lastScrollFraction = -1;

	// Use this for initialization
	private void Start () 
	{
		rectTransform = GetComponent<RectTransform>();
	}
	
	private void Update () 
	{
		// Steps one per frame towards the child count, up or down, so a batch of added or
		// destroyed children is handled over several frames.
		if (lastChildNum != transform.childCount)
		{
			lastChildNum += lastChildNum < transform.childCount ? 1 : -1;

			lastScrollFraction = scrollRect.normalizedPosition.y;
			int visibleChild = GetFirstChildIndexBelowScreenPosY(Screen.height);

			GameObject child = null;
			// Example: a first visible index of 5 destroys indices 0 to 2 and keeps 3 and 4, while
			// -1, 0 or 1 destroys nothing. Destroy takes effect at the end of the frame, so
			// indices stay stable inside the loop.
			if (visibleChild > 1) {
				for (var i = 0; i < visibleChild - 2; i++) {
					child = rectTransform.GetChild(i).gameObject;
					Destroy(child);
				}
			}
		}
	}

	private int RaycastChildIndexAtScreenPosY (int screenPosY)
	{
		var pointerEvent = new UnityEngine.EventSystems.PointerEventData (UnityEngine.EventSystems.EventSystem.current) {
			position = new Vector2(Screen.width/2, screenPosY)
		};

		var raycastResults = new System.Collections.Generic.List<UnityEngine.EventSystems.RaycastResult>();
		UnityEngine.EventSystems.EventSystem.current.RaycastAll(pointerEvent, raycastResults);

		// Only the first result is checked, so a hit on a grandchild or any other object returns
		// -1.
		if (raycastResults.Count > 0) {
			Transform hitTransform = raycastResults[0].gameObject.transform;

			if (hitTransform.parent == rectTransform)
			{
				int childIndex = hitTransform.GetSiblingIndex();
				Debug.Log("Object At Top Of Screen: " + raycastResults[0].gameObject.name);
				Debug.Log("Child Index At Top Of Screen: " + childIndex);
				return childIndex;
			}
		}
		return -1;
	}

	private int GetFirstChildIndexBelowScreenPosY (int screenPosY)
	{
		for (int i = 0; i < transform.childCount; i++) {
			var child = transform.GetChild(i);
			if (child.gameObject.activeSelf == false) {
				continue;
			}
			float posY = child.position.y;

			if (posY > screenPosY) {
				continue;
			}
			return i;
		}

		return -1;
	}

}
