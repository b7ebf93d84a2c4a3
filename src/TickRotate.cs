using UnityEngine;

/// <summary>
/// A simple component for rotating a transform in tick rates, e.g. for icons
/// </summary>
public class TickRotate : MonoBehaviour {
	float stepRate; 
	public float Duration = 2f;
	public int NumSteps = 14;
	public int Direction = -1;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		// Find the new step rate
		float timePerStep = Duration / NumSteps;
		// Fractional progress toward the next step; a value of 1 or more means a step is due.
		stepRate += Time.deltaTime / timePerStep;

		// Check if stepRate has reached 1
		int numStepsTrigger = (Mathf.FloorToInt(stepRate));
		if (numStepsTrigger >= 1) {
			// Reset rather than decrement, so a long frame still advances only one step.
			stepRate = 0;

			// Rotate by the amount required to show one step
			float stepRotation = (360f / NumSteps) * Direction;
			// The defaults give 2/14 ≈ 0.143 s and 360/14 ≈ 25.7 degrees per step.
			transform.Rotate(0f, 0f, stepRotation);
		}
	}
}
