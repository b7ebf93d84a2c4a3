/*
 * Keeps the latest album, item and media reported by the PhotoShpereBase on the same GameObject,
 * so subclasses can read them through properties. Subclasses react to those events by overriding
 * the virtual handlers. Awake wires every handler, including the black-screen and preload ones,
 * which do nothing here.
 */
using UnityEngine;

using Evmeria.Tordelin.Models;

[RequireComponent(typeof(PhotoShpereBase))]
public class PanoComponent : MonoBehaviour {

	private PhotoShpereBase _photoSphere;
	private AlbumDataEntry _album;
	private MediaDataEntry _media;
	private IPanoImageItem _item;

	public PhotoShpereBase PhotoSphere{
		get{
			return _photoSphere;
		}
	}
	public AlbumDataEntry Album{
		get{
			return _album;
		}
	}
	public MediaDataEntry Media{
		get{
			return _media;
		}
	}

	public IPanoImageItem Item{
		get{
			return _item;
		}
	}



    /// <summary>
    /// RequireComponent makes sure GetComponent finds the sphere. A subclass that overrides Awake
    /// must call base.Awake, as both subclasses do, or none of its handlers is ever subscribed.
    /// </summary>
    public virtual void Awake()
    {
        _photoSphere = GetComponent<PhotoShpereBase>();

        _photoSphere.OnMediaChanged += this.OnMediaChanged;
        _photoSphere.OnMediaDisplayed += this.OnMediaDisplayed;

        _photoSphere.OnAlbumChanged += this.OnAlbumChanged;
        _photoSphere.OnPreloadedMedia += this.OnPreloadedMedia;
        _photoSphere.OnItemChanged += this.OnItemChanged;

        _photoSphere.blackScreen.OnDisplayChanged += this.OnBlackScreenDisplayChanged;
    }

	public virtual void OnAlbumChanged(AlbumDataEntry album){
		_album = album;
	}
	public virtual void OnItemChanged(IPanoImageItem obj){
		_item = obj;
	}
	/// <summary>
	/// Both the change handler and the display handler store the media, so Media holds whichever of
	/// the two events fired last.
	/// </summary>
	public virtual void OnMediaChanged(MediaDataEntry media){
		_media = media;
	}
	public virtual void OnMediaDisplayed(MediaDataEntry media){
		_media = media;
	}

	public virtual void OnBlackScreenDisplayChanged(bool display){

	}
	public virtual void OnPreloadedMedia (MediaDataEntry entry)
	{
		
	}
}
