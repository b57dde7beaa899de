using UnityEngine;

public class DetectNotch : MonoBehaviour
{
	// Start is called before the first frame update
	private void Start()
	{
		// Counts the top and bottom insets together, in pixels. For example, 2436 - 2202 = 234.
		int notchSize = Screen.height - (int)Screen.safeArea.height;

		Debug.Log("Notch Height: " + notchSize);
	}

	// Update is called once per frame
	private void Update()
	{
	}
}
