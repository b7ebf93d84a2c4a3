/*
 * Base for data sources loaded from a remote service. Every set of Loading raises
 * OnNetworkingStateChanged. Subclasses override LoadFromRemote and use the protected helpers to
 * raise the data and error events.
 */
using System;

public class RemoteDataSource
{
	// event/delegates
	public event Action<RemoteDataSource> OnDataChanged;
	public event Action<RemoteDataSource> OnNetworkingStateChanged;
	public event Action<RemoteDataSource, string> OnNetworkError;

	// loading is a bit special
	private bool _loading = false;
	public bool Loading {
		get {
			return _loading;
		}
		set {
			_loading = value;
			if (OnNetworkingStateChanged != null) {
				OnNetworkingStateChanged (this);
			}
		}
	}

	// specified call timing manually
	public void Reload(bool focus = false, Action<RemoteDataSource> callback = null) {
		// Unless focus is true, a reload while one is already running just invokes the callback at
		// once, without starting another load.
		if (!focus && Loading) {
			if (callback != null) {
				callback (this);
			}
			return;
		}
		Loading = true;
		LoadFromRemote (callback);
	}

	public virtual void LoadFromRemote(Action<RemoteDataSource> callback = null)
    {
		// The base load finishes at once: it clears Loading, which raises the state event a second
		// time, and then calls the callback.
		Loading = false;
		if (callback != null) {
			callback (this);
		}
    }

    // helper for inherated class
    protected void CallDataChangedCallback() {
		if (OnDataChanged != null) {
			OnDataChanged (this);
		}
    }

	protected void CallOnNetworkError(string err) {
		if (OnNetworkError != null) {
			OnNetworkError (this, err);
		}
	}
}
