/*
 * Holds one thumbnail texture, keyed either by a path or URL string or by a PanoImageFile. Load
 * queues a decode task on the concurrent executor. The decoded RGBA buffer then goes through
 * UploadProcess, which creates a texture if none exists yet. The texture is a managed Texture2D on
 * the main-thread path, or a native plugin texture when VRSDKManager.UseThreadedTextureUpload is
 * set. The pixels are uploaded, the buffer is freed, a sprite is built and the caller's callback
 * runs. Once dataUploaded is set, later Load calls answer at once with the existing sprite. The
 * finalizer releases whatever native texture and buffer are still held.
 */
using UnityEngine;
using System;

public class CellTexture
{
    private string _fileUrl;
	private PanoImageFile _pif;
	private ImageSize _size;
	/// <summary>
	/// Set only on the threaded path by createTextureIfNeeds; while it is non-zero, IsNative is
	/// true and Texture wraps it on demand.
	/// </summary>
	private IntPtr _nativeTexture; 
	private Texture2D _texture; 
	/// <summary>
	/// The task currently decoding or uploading; a task's completion clears it only if it still
	/// points to that task, so an older task cannot clear a newer one.
	/// </summary>
	private AsyncTask loadingTask; 
	/// <summary>
	/// RGBA buffer from the decoder; this object owns it from decode until an upload frees it, and
	/// the finalizer frees it if it is still held.
	/// </summary>
	private IntPtr _rgbaData = IntPtr.Zero; 
	/// <summary>
	/// Passed to TextureUploadTask as its mipmapLevel on the threaded upload path.
	/// </summary>
	private static readonly int MipmapLevel = 4;

    private bool dataUploaded = false;

    private Sprite _sprite;

    public CellTexture(string url) {
        _fileUrl = url;
    }

	public CellTexture(PanoImageFile pif) {
		_pif = pif;
	}

    public string FileUrl { 
		get {
            return _fileUrl;
        }
    }

	public PanoImageFile ImageFile {
		get {
			return _pif;
		}
	}

	public ImageSize Size { 
		get {
            return _size;
		}
	}

	public Texture2D Texture { 
		get {
			// Wraps the native handle in an external Texture2D once, and only after a positive
			// size is known; on the main-thread path _texture is assigned directly and simply
			// returned.
			if (_texture == null && _nativeTexture != IntPtr.Zero && _size.Width > 0 && _size.Height > 0) {
				_texture = Texture2D.CreateExternalTexture (_size.Width, _size.Height, TextureFormat.RGBA32, true, false, _nativeTexture);
				_texture.name = "Pano_Cell_External(" + _size.Width + "x" + _size.Height + ")";
			} 
			return _texture;
		}
	}

    public bool IsNative { 
		get { 
            return _nativeTexture != IntPtr.Zero;
		}
	}

	/// <summary>
	/// Prefers the plugin handle, then the managed texture's handle, else IntPtr.Zero when no
	/// texture exists yet.
	/// </summary>
	public IntPtr GetNativeTexturePtr() {
		if (IsNative) {
			return _nativeTexture;
		} else if (_texture != null) {
            return _texture.GetNativeTexturePtr();
		} else {
            return IntPtr.Zero;
		}
	}

    private bool HasTexture { 
		get {
            return _nativeTexture != IntPtr.Zero || _texture != null;
		}
	}

	~CellTexture() {
		if (_nativeTexture != IntPtr.Zero) {
			IntPtr tmp = _nativeTexture;
			// The native texture is destroyed by a task queued on the texture upload executor, not
			// here; the handle is copied into a local for that task.
			AsyncTaskExecutor.TextureUploadExecutor().EnqueueTask(new BackgroundTask((obj) => {
                TordelinPlugin.DestroyNativeTexture(tmp);
            }, null));
		}

		if (_rgbaData != IntPtr.Zero) {
			TordelinPlugin.LogDebug ("[CellTexture] on dealloc: free image data " + _rgbaData);
			TordelinPlugin.FreeData (_rgbaData);
			_rgbaData = IntPtr.Zero;
		}
	}

	public bool IsMatch(string url)
    {
        return _fileUrl != null && _fileUrl.Equals(url);
    }

	public bool IsMatch(PanoImageFile pif) {
		return _pif != null && ReferenceEquals(_pif, pif);
	}

	/// <summary>
	/// A second Load while one is running only logs a warning and starts another decode. A failed
	/// decode never invokes cb.
	/// </summary>
	public void Load(Action<CellTexture> cb) {
		if (loadingTask != null) {
			TordelinPlugin.LogDebug ("[Warning] CellTexture calling Load while loading");
		}
		if (dataUploaded) {
			cb (this);
			return;
		}
		if (_pif != null) {
			localPanoDecode (cb);
		} else {
			remotePanoDecode(cb);
		}
	}

	private void localPanoDecode(Action<CellTexture> cb)
	{
		// The result is applied only while _pif still refers to the file captured here.
		PanoImageFile loadingFile = _pif;
		LocalPanoThumbLoadingTask t = new LocalPanoThumbLoadingTask (loadingFile,(LocalPanoThumbLoadingTask ti, bool success)=>{
			if (success) {
				if (_pif != loadingFile)
					return;
				ImageSize size = new ImageSize();
				size.Width = ti.Width;
				size.Height = ti.Height;
				_rgbaData = ti.Data;
				_size = size;

				TordelinPlugin.LogDebug("[CellTexture] decoded image data " + _rgbaData);

				UploadProcess(cb);
			}else if (loadingTask == ti) {
				loadingTask = null;
			}
		});
		loadingTask = t;
		AsyncTaskExecutor.ConcurrentExecutor().EnqueueTask (t);
	}

	private void remotePanoDecode(Action<CellTexture> cb)
	{
		string loadingUrl = _fileUrl;
		JpegDecodingTask decTask = new JpegDecodingTask (loadingUrl, (JpegDecodingTask obj)=>{
			// A decode that finishes after FileUrl no longer equals the requested URL is dropped
			// without touching any state.
			if (FileUrl != loadingUrl)
				return;
			if (obj.Success) {
				// Only the first decoded image and its size are used.
				_rgbaData = obj.Datas [0];
				_size = obj.Size [0];
				UploadProcess(cb);
			} else {
				loadingTask = null;
			}
		});
		loadingTask = decTask;
		AsyncTaskExecutor.ConcurrentExecutor().EnqueueTask(decTask);
	}

	/// <summary>
	/// Main-thread mode builds an empty Texture2D without mipmaps and calls cb synchronously.
	/// Threaded mode creates the native texture in the task's first delegate and calls cb from its
	/// second delegate.
	/// </summary>
	private void createTextureIfNeeds (System.Action cb) {
		if (!VRSDKManager.UseThreadedTextureUpload) {
			Texture2D t = new Texture2D(_size.Width,_size.Height,TextureFormat.RGBA32,false);
			t.Apply();
			_texture = t;
			if (cb != null) {
				cb();
			}
		} else {
			BackgroundTask t = new BackgroundTask ((a) =>{
				_nativeTexture = TordelinPlugin.NewTextureFromJpegData (IntPtr.Zero,_size.Width,_size.Height);
			}, (obj) =>{
				if (cb != null) {
					cb ();
				}
			});
			AsyncTaskExecutor.TextureUploadExecutor ().EnqueueTask (t);
		}
	}

	private void UploadProcess(Action<CellTexture> cb) {
		// A texture kept from an earlier load is reused, so only the pixel upload is repeated.
		if (HasTexture) {
			UploadToTexture (cb);
		} else {
			createTextureIfNeeds (() => {
                UploadToTexture (cb);
			});
		}
	}

	private void UploadToTexture(Action<CellTexture> cb) {
		if (VRSDKManager.UseThreadedTextureUpload) {
			UploadToTextureThreaded (cb);
		} else {
			UploadToTextureMainThread (cb);
		}
	}

	private void UploadToTextureMainThread(Action<CellTexture> cb) {
        Texture2D tex = Texture;
        // LoadRgbaPtr fills the texture from the native buffer, and Apply(true, false) regenerates
        // mipmaps while keeping the texture readable. The buffer is freed as soon as the GPU copy
        // is made.
        tex.LoadRgbaPtr(_rgbaData,_size.Width,_size.Height);
        tex.Apply(true,false);
        TordelinPlugin.FreeData(_rgbaData);
        _rgbaData = IntPtr.Zero;
        // The sprite covers the full texture rectangle with a centred pivot.
        _sprite = Sprite.Create (tex, new Rect (0f, 0f, Size.Width, Size.Height), new Vector2 (0.5f,0.5f));
        dataUploaded = true;
        TordelinPlugin.LogDebug ("[CellTexture] texture " + tex + " upload done ");
        if (cb != null) {
            cb (this);
        }
	}

	private void UploadToTextureThreaded(Action<CellTexture> cb) {
		IntPtr texHdl = GetNativeTexturePtr ();
		string localPath = FileUrl;
		// On success the buffer is freed before the URL check, so even a stale upload releases its
		// memory. On failure the buffer stays held and no callback runs.
		TextureUploadTask task = new TextureUploadTask (texHdl, localPath, _rgbaData, Size, (TextureUploadTask uploadObj) => {
            if (uploadObj.Success) {
				if (_rgbaData != IntPtr.Zero) {
					TordelinPlugin.LogDebug ("[CellTexture] free image data " + _rgbaData);
					TordelinPlugin.FreeData (_rgbaData);
					_rgbaData = IntPtr.Zero;
				}
                if (FileUrl != localPath)
                    return;
				// Reading Texture here creates the external wrapper around the native handle if it
				// does not exist yet.
				Texture2D tex = Texture;
				_sprite = Sprite.Create (tex, new Rect (0f, 0f, Size.Width, Size.Height), new Vector2 (0.5f,0.5f));
				dataUploaded = true;
				TordelinPlugin.LogDebug ("[CellTexture] texture " + texHdl + " upload done ");
                if (cb != null) {
                    cb (this);
                }
            }
			if (loadingTask == uploadObj) {
				loadingTask = null;
			}
		});
		task.resize = false;
		task.mipmapLevel = MipmapLevel;
		loadingTask = task;
		AsyncTaskExecutor.TextureUploadExecutor().EnqueueTask(task);
	}

    public Sprite sprite { get { 
            return _sprite;
        }
    }

    /// <summary>
    /// Cancels the running task but leaves loadingTask set; that task's own completion handler
    /// clears it.
    /// </summary>
    public void CancelLoading() {
        if (loadingTask != null) {
            loadingTask.Cancel ();
        }
    }

}
