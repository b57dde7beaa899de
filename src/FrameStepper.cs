/*
 * Keyboard pause and frame advance through Time.timeScale: S toggles pausing, and N runs one frame
 * at normal speed before pausing again.
 */
using UnityEngine;

public class FrameStepper : MonoBehaviour
{
	private bool IsOn = false;
	private bool IsStepping = false;


	public void Toggle() {
		IsOn = !IsOn;
	}

	public void Step() {
		IsStepping = true;
	}

	// Update is called once per frame
	void Update () 
	{
		if (Input.GetKeyDown (KeyCode.S)) {
			Toggle();
		} else if (Input.GetKeyDown (KeyCode.N)) {
			Step();
		}

		if (IsStepping) {
			Time.timeScale = 1;
			IsStepping = false;
		} else {
			Time.timeScale = IsOn ? 0 : 1;
		}
	}
}
