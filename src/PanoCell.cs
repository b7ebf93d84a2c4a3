/*
 * A grid cell that shows an IPanoImageItem as a thumbnail with its title, a count label and media
 * marks. setItem resets the cell and branches on the item's exact runtime type. For albums,
 * recommended albums and YouTube items, each branch makes sure a local image exists, by resizing
 * or downloading it. It then loads that image through a CellTexture taken from TextureLoader.
 * Asynchronous callbacks compare item with the item they started for, so a recycled cell does not
 * show an old image. A replaced CellTexture is returned to TextureLoader's pool. The cell also
 * follows room-settings changes to show or hide its live mark.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Evmeria.Tordelin.Models;
using System.IO;
using HtmlAgilityPack;

public class PanoCell : HoverSelectAbleItem, ITouchpadTapHandler, IPointerClickHandler, IPointerDownHandler
{
	public SceneCanvas sceneCanvas;
	public Image thumbImage;
	public Text text;
	public Text AdditionText;
	public Image AdditionBg;

	public Image PremiumMark;
    public Image ThreeDMark;
	public Image AudioMark;
	public Image NarrationMark;
    public Image VideoMark;

    public Image HotspotMark;

    public GameObject LiveMark;

	/// <summary>
	/// Invoked with this cell when it is tapped or clicked.
	/// </summary>
	public System.Action<PanoCell> OnTapCallback;
	public IPanoImageItem item { get; private set; }

	private AsyncTask loadingTask;
	private CellTexture cellTexture;
	/// <summary>
	/// Thumbnail size used both for resized cover file paths and for generating them.
	/// </summary>
	public static readonly ImageSize imgSize = new ImageSize { Width = 240, Height = 160 };

    void Awake()
	{
		text.text = string.Empty;
		AdditionText.text = string.Empty;
		disableAllMark();
        // Paired with the removal in OnDestroy; without it the static event would keep calling
        // destroyed cells.
        AlbumRoomManager.OnRoomSettingsChanged += AlbumRoomManager_OnRoomSettingsChanged;
	}

    void OnDestroy()
    {
        AlbumRoomManager.OnRoomSettingsChanged -= AlbumRoomManager_OnRoomSettingsChanged;
    }

    void AlbumRoomManager_OnRoomSettingsChanged()
    {
        MainThreadTask.ExecuteConcurrent((MainThreadTask obj) => {
            // item is read when the queued task runs, so the mark reflects whatever the cell shows
            // at that moment.
            AlbumDataEntry entry = item as AlbumDataEntry;
            LiveMark.SetActive(entry != null && AlbumRoomManager.IsVirtualRoomEnabled(entry));
        });
    }

    void disableAllMark () {
		VideoMark.gameObject.SetActive(false);
		AudioMark.gameObject.SetActive(false);
		NarrationMark.gameObject.SetActive(false);
		ThreeDMark.gameObject.SetActive(false);
		PremiumMark.gameObject.SetActive(false);
        HotspotMark.gameObject.SetActive(false);
        LiveMark.SetActive(false);
        AdditionBg.enabled = false;
	}

	public void OnTap()
	{
		TordelinPlugin.LogDebug("[PanoCell] ImageItem OnTap");
		if (OnTapCallback != null)
			OnTapCallback(this);
	}

	public void OnPointerDown(PointerEventData eventData)
	{}

	public void OnPointerClick(PointerEventData eventData)
	{
		TordelinPlugin.LogDebug("[PanoCell] ImageItem OnPointerClick");
		OnTap();
	}

    void ResetStatus ()
	{
		text.text = string.Empty;
		AdditionText.text = string.Empty;
		SetSelected(false);
		disableAllMark();
	}

	public void setItem(IPanoImageItem i)
	{
		// Assigning the same item skips the reset and reload but still refreshes the media marks
		// below.
		if (item != i)
		{
			ResetStatus();
			item = i;
			string title = i.Title().Replace('\n', ' ');
			text.SetEmojiText(title);
			if (loadingTask != null) {
				loadingTask.Cancel();
				loadingTask = null;
			}
			// Exact type comparisons mean a subclass of these types falls into the
			// unsupported-item warning.
			if (i.GetType() == typeof(AlbumDataEntry)) {
				setAlbumDataEntry (i as AlbumDataEntry);

            } else if (i.GetType() == typeof(PanoImageFile)) {
                setPanoImageFile (i as PanoImageFile);
            } else if (i.GetType() == typeof(PanoFolder)) {
				PanoFolder pf = i as PanoFolder;
				// A folder shows its item count, and its thumbnail comes from its present image
				// file.
				AdditionText.text = string.Format ("{0} Items", pf.Count ());
				AdditionBg.enabled = true;
				PanoImageFile pif = (i as PanoFolder).PresentPanoImageFile ();
                if (pif != null) {
                    setPanoImageFile (pif);
				}
            } else if (i.GetType() == typeof(RecommendAlbumDataEntry)) {
                SetRecommendAlbum (i as RecommendAlbumDataEntry);
            } else if (i.GetType() == typeof(YoutubeItem)) {
                SetYoutubeItem (i as YoutubeItem);
            } else {
				TordelinPlugin.LogWarn ("[PanoCell] Unsupported item:" + i);
			}
		}

		UpdateMediaIndicator ();

	}

	/// <summary>
	/// A recommended album shows no count and no marks; if its cover has no id, the cell returns
	/// before any image is loaded.
	/// </summary>
	void SetRecommendAlbum(RecommendAlbumDataEntry ra)
    {
        FileDataEntry fileEntry =ra.coverFile;
		AdditionText.text = string.Empty;
		disableAllMark();
        if (fileEntry.id == null)
            return;
        
        if (File.Exists(fileEntry.NormalizedFilePath(imgSize))) {
			loadRecommendAlbumCover (ra);
		} else {
			if (fileEntry.isDownloaded ()) {
				fileEntry.GenerateResizedImage (imgSize,() =>{
					// The cell may have been given another item while the image was resized.
					if (item != ra)
						return;
					loadRecommendAlbumCover (ra);
				});
			} else {
				// The load runs after the download whatever the error string holds.
				fileEntry.Download (null, ra.id, (FileDataEntry obj, string err) => {
					if (item != ra)
						return;
					loadRecommendAlbumCover (ra);
				});
			}
		}

    }

    /// <summary>
    /// An album shows its total count and a premium mark; if its cover has no id, the thumbnail is
    /// cleared.
    /// </summary>
    void setAlbumDataEntry(AlbumDataEntry album) {
		FileDataEntry fileEntry = album.coverFile;
        string shareId = album.id;
        string containerType = null;
		AdditionText.text = string.Format ("{0}",album.totalNum);
        AdditionBg.enabled = true;
        PremiumMark.gameObject.SetActive(album.HasPremiumContents);
        if (fileEntry.id == null) {
            setSprite (null);
            return;
        }
        if (File.Exists(fileEntry.NormalizedFilePath(imgSize))) {
			loadAlbumCover (album);
		} else {
            setSprite (null);
            if (fileEntry.isDownloaded ()) {
				fileEntry.GenerateResizedImage (imgSize, () =>{
					if (item != album)
						return;
					loadAlbumCover (album);
				});
			} else {
				// After the download, a resize is attempted whatever the error string holds, and
				// the cover is loaded only if the cell still shows this album.
				fileEntry.Download (containerType, shareId, delegate(FileDataEntry obj, string err) {
					fileEntry.GenerateResizedImage (imgSize,() =>{
						if (item != album)
							return;
						loadAlbumCover (album);
					});
				});
			}
		}
    }

    void SetYoutubeItem(YoutubeItem ytbItem) {
        string localPath = ytbItem.CachedFilePath;
        if (File.Exists(localPath)) {
            LoadYoutubeItem (ytbItem);
        } else {
            setSprite (null);
            ytbItem.Download ((YoutubeItem obj, string err) => {
                if (item != ytbItem)
                    return;
                LoadYoutubeItem (ytbItem);
            });
        }
    }

    private void LoadYoutubeItem(YoutubeItem ytbItem) {
        string localPath = ytbItem.CachedFilePath;
        // If the current CellTexture already matches this path, its sprite is reused and nothing
        // new is requested.
        if (cellTexture != null && cellTexture.IsMatch (localPath)) {
            if (cellTexture.sprite != null) {
                setSprite (cellTexture.sprite);
            }
            return;
        }
        if (cellTexture != null) {
            TextureLoader.Instance.EnqueueTexture (cellTexture);
            cellTexture = null;
        }
        setSprite (null);
        // Returns a pooled texture for this path when there is one, so an already uploaded texture
        // calls back at once.
        cellTexture = TextureLoader.Instance.requestTextureForFile (localPath);
        cellTexture.Load ((CellTexture obj) => {
            if (item != ytbItem)
                return;
            setSprite (obj.sprite);
        });
    }

    void UpdateMediaIndicator() {
		if (item.GetType () != typeof(AlbumDataEntry)) {
			disableAllMark ();
			// A folder keeps the background of its item count.
			AdditionBg.enabled = item.GetType () == typeof(PanoFolder);
		} else {
            AlbumDataEntry album = item as AlbumDataEntry;
            ThreeDMark.gameObject.SetActive (album.stereoContent);
            NarrationMark.gameObject.SetActive (album.HasNarrationHint);
            // The audio mark is hidden whenever the narration mark is shown.
            AudioMark.gameObject.SetActive (!album.HasNarrationHint && (album.HasBgmHint || album.MediaHasAudio));
            VideoMark.gameObject.SetActive (album.HasVideo);
            HotspotMark.gameObject.SetActive (album.HasHotspot);
            LiveMark.SetActive (AlbumRoomManager.IsVirtualRoomEnabled (album));
		}
	}

	void loadRecommendAlbumCover(RecommendAlbumDataEntry album) {
		loadItemCover (album, album.coverFile);
	}

	void loadAlbumCover(AlbumDataEntry album) {
		loadItemCover (album, album.coverFile);
	}

	void loadItemCover (IPanoImageItem album, FileDataEntry fileEntry) {
		// Prefers the resized file and falls back to the full cached file when no resized copy
		// exists.
		string localPath = fileEntry.NormalizedFilePath (PanoCell.imgSize);
		if (!File.Exists (localPath))
			localPath = fileEntry.CachedFilePath;
		if (cellTexture != null && cellTexture.IsMatch (localPath)) {
			if (cellTexture.sprite != null) {
				setSprite (cellTexture.sprite);
			}
			return;
		}
		if (cellTexture != null) {
			TextureLoader.Instance.EnqueueTexture (cellTexture);
			cellTexture = null;
		}
		setSprite (null);
		cellTexture = TextureLoader.Instance.requestTextureForFile (localPath);
		cellTexture.Load ((CellTexture obj) => {
			if (item != album)
				return;
			setSprite (obj.sprite);
		});
	}

	/// <summary>
	/// A set sprite is shown flipped vertically; clearing it restores the normal scale.
	/// </summary>
	void setSprite(Sprite s) {
		TordelinPlugin.LogDebug (string.Format (" change sprite:{0}", s));
		Sprite old = thumbImage.overrideSprite;
		thumbImage.overrideSprite = s;
		if (s != null) {
			(thumbImage.transform as RectTransform).localScale = new Vector3(1f,-1f,1f);
		}else{
			(thumbImage.transform as RectTransform).localScale = new Vector3(1f,1f,1f);
		}
	}

	void setPanoImageFile(PanoImageFile pif) {
		// The identity match with ReferenceEquals lets the same file object reuse its existing
		// texture.
		if (cellTexture != null && cellTexture.IsMatch (pif)) {
			if (cellTexture.sprite != null) {
				setSprite (cellTexture.sprite);
			}
			return;
		}
		if (cellTexture != null) {
			TextureLoader.Instance.EnqueueTexture (cellTexture);
			cellTexture = null;
		}
		setSprite (null);
		cellTexture = TextureLoader.Instance.requestTextureForFile (pif);
		cellTexture.Load ((CellTexture obj) => {
			// The result is dropped when the cell now shows another file, or a folder whose
			// present file is another one.
			Type itemType = item.GetType ();
			if (itemType == typeof(PanoImageFile) && item != pif)
				return;
			if (itemType == typeof(PanoFolder) && (item as PanoFolder).PresentPanoImageFile () != pif)
				return;
			setSprite (obj.sprite);
		});
	}
}
