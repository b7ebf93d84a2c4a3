/*
 * Chooses and controls playback for the taglink of the media shown in a photo sphere, routing
 * video to a MoviePlayerSample and audio to an AlbumAudio. A media change goes through
 * CheckMediaTaglink and taglinkForMedia to PlayTagLink, which decodes the link asynchronously and
 * passes it on to PlayDecodedLink and Play. Both players ask CanPlayerStart before starting and
 * set WaitingStart when refused; StartPlayMediaIfCan starts them later, once display events show
 * the first media is ready. Finished playback restarts from OnPlaybackCompletion when the taglink
 * is marked to loop.
 */
using UnityEngine;

using Evmeria.Tordelin.Models;

[RequireComponent(typeof(PhotoShpereBase))]
public class PlaybackManager : PanoComponent
{
    /// <summary>
    /// Handlers added to PreventStart return true to block a player from starting.
    /// </summary>
    public delegate bool PreventDelegate();

    private SceneCanvas SceneCanvasRef;
    private InfoCanvas InfoCanvasRef;

    public MoviePlayerSample androidMediaPlayer;
    public AlbumAudio musicPlayer;
    public TagLinkDataEntry CurrentData;
    public PreventDelegate PreventStart;

    private static System.Action<bool, string> sd;
    
    /// <summary>
    /// Always the video player; music is handled through musicPlayer directly.
    /// </summary>
    public BasePlayer Player { get { return this.androidMediaPlayer; } }

    /// <summary>
    /// Unknown when there is no current taglink or it has no media.
    /// </summary>
    private AtmSourceType SourceType
    {
        get
        {
            if (CurrentData != null && CurrentData.Media != null)
            {
                return CurrentData.Media.SourceType;
            }
            return AtmSourceType.Unknown;
        }
    }

	private void Start()
	{
        // CanPlayerStart reads SceneCanvasRef, which is only assigned here.
        this.SceneCanvasRef = PhotoSphere.SceneCanvasRef;
        this.InfoCanvasRef = this.PhotoSphere.InfoCanvasRef;
		// The same gate and completion handler are attached to both players, so each starts and
		// loops under identical rules.
		androidMediaPlayer.CanPlayerStart += new BasePlayer.CanPlayerStartCallback(CanPlayerStart);
		musicPlayer.CanPlayerStart += new BasePlayer.CanPlayerStartCallback(CanPlayerStart);
		androidMediaPlayer.CompletionCallback += new BasePlayer.PlayerCompletionCallback(OnPlaybackCompletion);
		musicPlayer.CompletionCallback += new BasePlayer.PlayerCompletionCallback(OnPlaybackCompletion);
	}

    private void OnPlaybackCompletion(BasePlayer p)
    {
        // Exact type comparison: loops only when the current item is a MediaDataEntry itself, not
        // a subclass, the sphere allows audio to restart and the taglink has ShouldLoop set.
        if (this.Item.GetType() != typeof(MediaDataEntry))
        {
            return;
        }
        if (this.PhotoSphere.CanAudioRestart() &&
            CurrentData != null &&
            CurrentData.ShouldLoop == true)
        {
            TordelinPlugin.LogDebug("restart taglink play");
            p.Play(); //loop the audio
        }
    }
    
    
    
    private void PlayDecodedLink(TagLinkDataEntry data)
    {
        this.Player.gameObject.SetActive(true);
        // A link equal to the video player's current URL toggles play and pause rather than
        // reloading; bin content is downloaded and played from the file; anything else is routed
        // by object type.
        if (data.decodedLink.Equals(this.Player.mediaFullPath))
        {
            this.Player.PlayOrPause();
        }
        else if (data.HasValidBinContent())
        {
            this.DownloadBinContent(data);
        }
        else
        {
            this.Play(data);
        }
    }

    private void Play(TagLinkDataEntry data)
    {
        // Starting one kind stops the other player, so this path never runs video and music
        // together; unknown, posture stream and hotspot types do nothing.
        switch (data.ObjectType)
        {
            case TagLinkObjectType.Binary_Video:
            case TagLinkObjectType.Link_YouTube_Video:
                this.musicPlayer.Stop();
                this.Player.playUrl(data.decodedLink, data.Media.StartPoint(), data.Media.EndPoint());
                break;
            case TagLinkObjectType.Binary_Audio:
            case TagLinkObjectType.Link_YouTube_Audio:
            case TagLinkObjectType.Link_Soundcloud_Audio:
                this.Player.Stop();
                this.musicPlayer.Play(data);
                break;
            case TagLinkObjectType.Unknown:
                break;
            case TagLinkObjectType.Binary_Posture_Stream:
                break;
            case TagLinkObjectType.Pano_Hotspot:
                break;
        }
    }

    private void DownloadBinContent(TagLinkDataEntry data)
    {
        // Downloaded content is played as music through the video player's PlayMusicUrl, from a
        // file URL with no window; a failed download plays nothing.
        data.DownloadBinContent(null, null, delegate(bool success, string path)
        {
            if (success == true)
            {
                androidMediaPlayer.PlayMusicUrl("file://" + path, 0, 0);
            }
        });
    }

    public void StartPlayMediaIfCan()
    {
        if (this.PhotoSphere.Explorer.DataSource.GetType() != typeof(AlbumDataEntry))
        {
            return;
        }

        AlbumDataEntry album = this.PhotoSphere.Explorer.DataSource as AlbumDataEntry;
        TagLinkDataEntry data = album.FirstMediaTagLinkData;
        if (data == null)
        {
            return;
        }
        if (data.decodedLink == null)
        {
            return;
        }

        // The sphere file checked is that of the album's first item.
        MediaDataEntry entry = album.PanoImageItemAt(0) as MediaDataEntry;
        var file = entry.MediaFileForShpere();
        // Pending playback resumes only after the first sphere file is downloaded, on whichever
        // player is waiting for permission to start, once the same gate lets it start.
        if (file.isDownloaded() == false)
        {
            return;
        }
        
        foreach (BasePlayer p in new BasePlayer[] { Player, musicPlayer })
        {
            if (p.WaitingStart && CanPlayerStart(p))
            {
                TordelinPlugin.LogDebug("start play pending media");
                p.Play();
            }
        }
    }

    public void PlayTagLink(TagLinkDataEntry data)
    {
		TordelinPlugin.LogDebug("[PlaybackManager]PlayTagLink");
		
		IPanoImageItem item = this.Media; // OnMediaChanged comes before OnItemChanged, so Item is still the previous one
		data.GetDecodedLink(delegate(string link, string error)
		{
            TordelinPlugin.LogDebug(string.Format("[PlaybackManager] got link:{0} error:{1}", link, error));
            // Link decoding is asynchronous. A result that arrives after the media changed, or
            // after the album was cleared, is dropped.
            if (this.Media != item)
            {
                return;
            }

			if (this.Album == null)
            {
                return;
            }

			
            // A decoded link plays only while the scene canvas is not visible; a failed decode
            // puts the link and error on the info canvas.
            if (link != null)
            {
                if (this.SceneCanvasRef.IsVisible() == false)
                {
                    this.PlayDecodedLink(data);
                }
            }
            else
            {
                this.InfoCanvasRef.BodyText.text = string.Format("Failed Decode URL:\n{0}\n\nError:\n{1}", data.link, error);
            }
        });
    }

    public void PreloadTaglinkBinContent(TagLinkDataEntry data)
    {
        // Starts the bin download early for preloaded media; its result is ignored.
        if (data.binContent != null)
        {
            data.DownloadBinContent(null, null, delegate(bool success, string path)
            {
			});
        }
    }

    public void CloseMovieCallback()
    {
        androidMediaPlayer.Stop();
        androidMediaPlayer.gameObject.SetActive(false);
    }

    public void ResetPlay()
    {
        // Both players are deactivated and reset, leaving them idle until the next PlayTagLink.
        androidMediaPlayer.gameObject.SetActive(false);
		androidMediaPlayer.ResetPlay();
		musicPlayer.gameObject.SetActive(false);
		musicPlayer.ResetPlay();
    }

    public void Pause()
    {
        // The video player object is deactivated before it is paused; the music pauses with it.
        Player.gameObject.SetActive(false);
        Player.Pause();
        musicPlayer.Pause();
    }

	public bool isPlaying()
	{
		return Player.isPlaying();
	}
	
	public override void OnAlbumChanged(AlbumDataEntry album)
	{
		base.OnAlbumChanged(album);
		// Clearing the album hides the video object and pauses both players.
		if(album == null) {
			this.Pause();
		} 
    }

    public override void OnMediaChanged(MediaDataEntry media)
    {
        TordelinPlugin.LogDebug("OnMediaChanged");
        base.OnMediaChanged(media);
        this.CheckMediaTaglink(media);

    }

    public override void OnItemChanged(IPanoImageItem obj)
    {
        base.OnItemChanged(obj);
        // Entering a video item stops the taglink video and clears CurrentData, so when a media
        // comes back CheckMediaTaglink treats even the same taglink as new and plays it again.
        if (obj.GetType() == typeof(VideoItem))
        {
			Player.Stop();
			CurrentData = null;
        }
    }

	public override void OnMediaDisplayed(MediaDataEntry media)
    {
        TordelinPlugin.LogDebug("OnMediaDisplayed");
        base.OnMediaDisplayed(media);
        // Pending playback is resumed only when the explorer shows its first item.
        if (this.PhotoSphere.Explorer.CurrentItemIndex() == 0)
        {
            this.StartPlayMediaIfCan();
        }
    }

    #region 
    private void CheckMediaTaglink(MediaDataEntry entry)
    {
        TordelinPlugin.LogDebug("CheckMediaTaglink");
        TagLinkDataEntry taglinkEntry = this.taglinkForMedia(entry);
        // Nothing happens when the taglink is unchanged, so consecutive medias inheriting one
        // taglink keep playing; a change to no taglink stops both players.
        if (this.CurrentData != taglinkEntry)
        {
            this.CurrentData = taglinkEntry;
            if (taglinkEntry != null)
            {
                this.PlayTagLink(this.CurrentData);
            }
            else
            {
                Player.Stop();
                musicPlayer.Stop();
            }
        }
    }

    /// <summary>
    /// Finds the media's taglink
    /// </summary>
    private TagLinkDataEntry taglinkForMedia(MediaDataEntry media)
    {
        // Own taglink first, otherwise the nearest earlier media in the album that has one. For
        // medias A (taglink T), B, C, a call for C checks B then A and returns T.
        if (media.TagLinkData != null)
        {
            return media.TagLinkData;
        }
        else if (this.Album != null)
        {
            var items = this.Album.medias;
            int index = items.IndexOf(media);
            var previousItems = items.GetRange(0, index);
            previousItems.Reverse();
            foreach (MediaDataEntry item in previousItems)
            {
                if (item.TagLinkData != null)
                {
                    return item.TagLinkData;
                }
            }
        }
        return null;
    }
    #endregion

    public override void OnPreloadedMedia(MediaDataEntry entry)
    {
        base.OnPreloadedMedia(entry);
        // Only media whose taglink has already been checked and found get their content preloaded.
        if (entry.tagLinkChecked == true && entry.TagLinkData != null)
        {
            this.PreloadTaglinkBinContent(entry.TagLinkData);
        }
    }

    public override void OnBlackScreenDisplayChanged(bool display)
    {
		TordelinPlugin.LogDebug("blackScreen_OnDisplayChanged");
        base.OnBlackScreenDisplayChanged(display);
        // A change of the black screen also retries pending playback.
        this.StartPlayMediaIfCan();
    }

    private bool CanPlayerStart(BasePlayer p)
    {
        // A scene canvas that is not hidden blocks playback.
        if (this.SceneCanvasRef.CanvasVisible != SceneCanvas.Visibility.Hidden)
        {
            return false;
        }


        // The invocation list is walked so each handler's result is seen; invoking the multicast
        // delegate directly would return only the last handler's value. Any true blocks the start.
        if (PreventStart != null)
        {
            foreach (PreventDelegate handle in PreventStart.GetInvocationList())
            {
                if (handle())
                {
                    TordelinPlugin.LogDebug("[PlaybackManager] audio Prevented");
                    return false;
                }
            }
        }

        return true;
    }
}
