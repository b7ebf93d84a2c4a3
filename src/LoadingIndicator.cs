/*
 * Shows a spinning renderer while IsLoading is true and the component is enabled, hides it on
 * disable, and restores it from IsLoading on enable.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingIndicator : MonoBehaviour {

	private Renderer _renderer;
	private TickRotate _rotate;
	private bool _isLoading;

	void Awake()
	{
		_renderer = GetComponent<Renderer> ();
		_rotate = GetComponent<TickRotate> ();
	}

	public bool IsLoading
	{
		get{
			return _isLoading;
		}

		set{
			if(_isLoading != value) {
				ShowIndicator(value && this.enabled);
			}

			_isLoading = value;
		}
	}

	void ShowIndicator(bool shown)
	{

		_renderer.enabled = shown;
		_rotate.enabled = shown;
	}

	void OnDisable()
	{
		ShowIndicator (false);
	}

	void OnEnable()
	{
		ShowIndicator (IsLoading);
	}
}
