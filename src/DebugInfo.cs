using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Frame-rate readout. GalaCameraRig puts one on the centre camera and DebugPanel's FPS toggle
/// enables or disables it together with the DebugUIManager canvas, whose Text shows the rate.
/// </summary>
public class DebugInfo : MonoBehaviour
{
	public Text FpsText;

	private int frames;
	private float elapsed;

	void Start()
	{
		enabled = DebugManager.shouldDisplayFPS;
		GameObject ui = GameObject.Find ("DebugUIManager");
		if (FpsText == null && ui != null) {
			FpsText = ui.GetComponentInChildren<Text> ();
		}
	}

	void Update()
	{
		// Averaged over whole seconds.
		frames++;
		elapsed += Time.unscaledDeltaTime;
		if (elapsed >= 1f) {
			if (FpsText != null) {
				FpsText.text = string.Format ("{0:F1} FPS", frames / elapsed);
			}
			frames = 0;
			elapsed = 0;
		}
	}
}
