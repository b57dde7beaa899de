/*
 * Reads touch and mouse input each frame to report drag deltas, left or right swipes and clicks
 * for its RectTransform. A press inside the rect arms m_dragging. Movement is forwarded as deltas
 * through m_onDrag regardless of where it began. On release of an armed press, the total offset
 * from the press is classified by OnSwipe.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(RectTransform))]
public class Swipe : MonoBehaviour
{
	/// <summary>
	/// Distances are in screen pixels; a total offset between the click and swipe limits fires
	/// nothing.
	/// </summary>
	public float m_minimumSwipeDistance = 75f;
	public float m_maxClickDistance = 5f;

	public DragEvent m_onDrag;
	public UnityEvent m_onSwipeLeft;
	public UnityEvent m_onSwipeRight;
	public UnityEvent m_onSwipeClick;

	private Vector3 m_lastMousePosition;
	private Vector3 m_mouseDragStart;

	private Vector2 m_swipeStart;

	private bool m_dragging;

	private RectTransform _targetRect;

	private void Start()
	{
		_targetRect = GetComponent<RectTransform>();
	}

	private void Update()
	{
		#region touch input
		// Only the first touch is tracked.
		if (Input.touchCount > 0)
		{
			if (Input.GetTouch(0).phase == TouchPhase.Began)
			{
				m_swipeStart = Input.GetTouch(0).position;
				// Like the mouse test below, this passes no camera, which is what a Screen Space
				// Overlay canvas expects.
				if (RectTransformUtility.RectangleContainsScreenPoint(_targetRect, m_swipeStart))
				{
					m_dragging = true;
				}
			}
		}
		#endregion
		#region mouse input
		if (Input.GetMouseButtonDown(0))
		{
			// swipe
			m_mouseDragStart = Input.mousePosition;
			// drag
			m_lastMousePosition = Input.mousePosition;

			if (RectTransformUtility.RectangleContainsScreenPoint(_targetRect, m_mouseDragStart))
			{
				m_dragging = true;
			}
		}
		#endregion


		#region touch drag
		if (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Moved)
		{
			Vector2 delta = Input.GetTouch(0).deltaPosition;
			Movement(delta);
		}
		#endregion
		#region mouse drag
		// Touches also drive the emulated mouse, so this runs only while no touch is down.
		if (Input.touchCount == 0 && Input.GetMouseButton(0) && Input.mousePosition != m_lastMousePosition)
		{
			Movement(Input.mousePosition - m_lastMousePosition);
			m_lastMousePosition = Input.mousePosition;
		}
		#endregion




		#region touch swipe
		if (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended
			&& m_dragging)
		{
			m_dragging = false;
			// This is the total offset from the touch start, not the last frame's delta.
			var touchPosition = (Input.GetTouch(0).position - m_swipeStart);

			OnSwipe(touchPosition);
		}
		#endregion
		#region mouse swipe
		if (Input.GetMouseButtonUp(0) && m_dragging)
		{
			m_dragging = false;
			var mousePosition = (Vector2)(Input.mousePosition - m_mouseDragStart);

			OnSwipe(mousePosition);
		}
		#endregion
	}

	private void Movement(Vector2 _delta)
	{
		m_onDrag.Invoke(_delta);
	}

	private void OnSwipe(Vector2 _movement)
	{
		if (_movement.magnitude >= m_minimumSwipeDistance)
		{
			// Direction comes only from the horizontal sign: an offset of (-10, 80) has magnitude
			// about 80.6, which is long enough, and counts as a left swipe.
			if (_movement.x > 0)
			{
				m_onSwipeRight.Invoke();
			}
			else
			{
				m_onSwipeLeft.Invoke();
			}
		}
		else if (_movement.magnitude <= m_maxClickDistance)
		{
			// Sends the negated total offset, cancelling the small drag deltas already emitted for
			// this press, before reporting the click.
			Movement(-_movement);
			m_onSwipeClick.Invoke();
		}
	}
}

[System.Serializable]
public class DragEvent : UnityEvent<Vector2>
{
}
