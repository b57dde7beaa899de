/*
 * Turns vertical drags into scroll positions for a paragraph holder, with optional fling inertia.
 * Drag callbacks only record pointer positions and a short history of per-event deltas. LateUpdate
 * applies them each frame: it follows the pointer while a drag offset exists and otherwise decays
 * the leftover inertia. When a drag ends, the median of the recorded deltas becomes the inertia,
 * and a new press stops it.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

internal static class MedianExtensions
{
	/// <summary>
	/// Sorts a copy and returns the middle element, or the mean of the two middle ones: {3,1,4,2}
	/// sorts to 1,2,3,4 and gives (3+2)/2 = 2.5.
	/// </summary>
	public static float Median(this float[] array)
	{
		int arrayLength = array.Count();
		int halfArrayLength = array.Count() / 2;

		var orderedArray = array.OrderBy(n => n);

		// if even, get average of two middle numebrs
		if (arrayLength % 2 == 0)
		{
			return (orderedArray.ElementAt(halfArrayLength) + orderedArray.ElementAt(halfArrayLength - 1)) / 2;
		}
		// if odd return middle number
		else
		{
			return orderedArray.ElementAt(halfArrayLength);
		}
	}

	public static double Median(this double[] array)
	{
		int arrayLength = array.Count();
		int halfArrayLength = array.Count() / 2;

		var orderedArray = array.OrderBy(n => n);

		// if even, get average of two middle numebrs
		if (arrayLength % 2 == 0)
		{
			return (orderedArray.ElementAt(halfArrayLength) + orderedArray.ElementAt(halfArrayLength - 1)) / 2;
		}
		// if odd return middle number
		else
		{
			return orderedArray.ElementAt(halfArrayLength);
		}
	}
}

public class ScrollInput : MonoBehaviour, IPointerDownHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
{
	private enum ScrollMode
	{
		/// <summary>
		/// Absolute moves content from its drag-start position by the canvas-scaled pointer offset;
		/// Continuous adds the raw offset every frame, so content keeps moving while the pointer is
		/// away from where the drag began.
		/// </summary>
		Absolute,
		Continuous
	}

	[SerializeField]
	private ScrollableParagraphHolder _content;

	[SerializeField]
	private ScrollMode mode;

	[SerializeField]
	private Canvas canvas;

	private float scrollMultiplier = 1f;

	private float _dragBeginYPos;
	private float _dragBeginContentYPos;
	private bool _isDragging;

	private float _dragCurrentYPos;

	private float _yDistance;

	private float _inertia;
	[SerializeField]
	private float _minimumInertia = 5f;

	[SerializeField]
	private bool useInertia = true;
	/// <summary>
	/// Holds the last six pointer Y deltas, newest first.
	/// </summary>
	private float[] _lastVelocityArray = new float[6];

	[Range(0.5f, 1.0f)]
	[SerializeField]
	private float inertiaMultiplier = 0.975f;

	public void OnBeginDrag(PointerEventData eventData)
	{
		_isDragging = true;

		_dragBeginYPos = eventData.position.y;
		_dragCurrentYPos = eventData.position.y;
		_dragBeginContentYPos = _content.rectTransform.anchoredPosition.y;
	}

	public void OnDrag(PointerEventData eventData)
	{
		_isDragging = true;

		if (useInertia)
		{
			// Builds a shifted copy so index 0 holds the newest delta and the oldest drops off.
			float[] tempArray = new float[_lastVelocityArray.Length];
			// Shift everything along
			for (int j = 1; j < _lastVelocityArray.Length; j++)
			{
				tempArray[j] = _lastVelocityArray[j - 1];
			}
			// Record Velocity in first spot
			tempArray[0] = eventData.position.y - _dragCurrentYPos;

			_lastVelocityArray = tempArray;
		}
		_dragCurrentYPos = eventData.position.y;
	}

	private void LateUpdate()
	{
		scrollMultiplier = 1 / canvas.scaleFactor;

		// After OnEndDrag zeroes both positions, this is zero, so inertia takes over.
		_yDistance = _dragCurrentYPos - _dragBeginYPos;

		if (Mathf.Abs(_yDistance) > float.Epsilon)
		{
			float newYPosition = _content.rectTransform.anchoredPosition.y;

			if (mode == ScrollMode.Absolute)
			{
				newYPosition = _dragBeginContentYPos + _yDistance * scrollMultiplier;
			}
			else if (mode == ScrollMode.Continuous)
			{
				newYPosition += _yDistance;
			}

			_content.SetScrollPosition(newYPosition);
		}
		else if (useInertia)
		{
			if (_inertia < -1f || _inertia > 1f)
			{
				float newYPosition = _content.rectTransform.anchoredPosition.y;
				// Each frame the inertia shrinks by the multiplier before being added: 10 becomes
				// 9.75 at 0.975, and it stops once within ±1.
				newYPosition += _inertia *= inertiaMultiplier;

				_content.SetScrollPosition(newYPosition);
			}
		}
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		_isDragging = false;
		_dragBeginYPos = 0;
		_dragBeginContentYPos = 0;
		_dragCurrentYPos = 0;

		if (useInertia)
		{
			// Apply intertia
			_inertia = _lastVelocityArray.Median();

			// Releases slower than the threshold produce no fling and clear the history.
			if (Mathf.Abs(_inertia) < _minimumInertia)
			{
				_inertia = 0;
				Array.Clear(_lastVelocityArray, 0, _lastVelocityArray.Length);
			}
		}
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		if (!_isDragging && Mathf.Abs(_inertia) > 0f)
		{
			_inertia = 0;
			Array.Clear(_lastVelocityArray, 0, _lastVelocityArray.Length);
		}
	}
}
