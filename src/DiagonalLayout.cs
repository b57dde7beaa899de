/*
 * Each frame, places every child RectTransform along a diagonal, one m_spacing step per sibling
 * index, with the run of insets balanced around the middle of the parent rect, while keeping each
 * child's current width and height.
 */
using UnityEngine;

public class DiagonalLayout : MonoBehaviour {

	[SerializeField]
	private Vector2 m_spacing = new Vector2(0.0f, 0.0f);
	private int m_childCount = 0;

	private bool SomethingIsWrong () {
		if (null == gameObject) {
			return true;
		}
		if (null == gameObject.transform) {
			return true;
		}
		if (null == GetComponent<RectTransform>()){
			return true;
		}
		return false;
	}
	// Update is called once per frame
	void Update () {

		if (SomethingIsWrong()) {
			return;
		}
		
		var rTransform = GetComponent<RectTransform>();
		m_childCount = gameObject.transform.childCount;

		Vector2 offset = new Vector2();
		offset.Set(0.0f, 0.0f);

		offset.x = rTransform.rect.width * 0.5f;
		offset.y = rTransform.rect.height * 0.5f;

		// Example: a 100x80 parent with spacing (10, 20) and three children gives offset (40, 20),
		// so the left insets are 40, 50, 60 and the top insets are 20, 40, 60.
		offset -= m_spacing * (m_childCount - 1) * 0.5f;
		for (int index = 0; index < m_childCount; index++) {
			var child = gameObject.transform.GetChild(index).gameObject;

			var childRectTransform = child.GetComponent<RectTransform>();

			childRectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, m_spacing.x * index + offset.x, childRectTransform.rect.width);
			childRectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, m_spacing.y * index + offset.y, childRectTransform.rect.height);
		}
	}
}
