/*
 * Keeps this object's CanvasGroup alpha at Target's alpha times Factor, applied in Start and every
 * Update; with Factor 0.5 and Target alpha 0.8 it becomes 0.4.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlphaSync : MonoBehaviour {

	public CanvasGroup Target;

	private CanvasGroup Group;
	public float Factor = 1;

	void Start () {
		if (Target == null) {
			TordelinPlugin.LogError("AlphaSync missing target");
		}

		if (Group == null) {
			Group = GetComponent<CanvasGroup>();
		}
		if (Group == null) {
			TordelinPlugin.LogError("AlphaSync missing Group");
		}
		
		Group.alpha = Target.alpha*Factor;
	}
	
	void Update () {

		Group.alpha = Target.alpha*Factor;
	}
}
