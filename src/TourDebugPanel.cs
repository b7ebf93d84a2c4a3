/*
 * Debug list panel for recording and playing album tours. It follows the current album and media
 * through PhotoSphere events, and it shows the album title and a status line: recording, then
 * playing, then idle. Choosing cell 0 toggles recording and cell 1 toggles playback. Both do
 * nothing while the album or media is missing.
 */
using Evmeria.Tordelin;
using Evmeria.Tordelin.Models;
using UnityEngine;
using UnityEngine.UI;

public class TourDebugPanel : ListPanel
{
    public PhotoShpereBase PhotoSphere;
    public TourPlayer tPlayer;
    public AlbumRoomManager roomManager;
    public Text InfoText;

    MediaDataEntry Media;
    AlbumDataEntry Album;
    public DiscCell playCell;
    public DiscCell recordCell;

    void Start ()
    {
        Media = PhotoSphere.Explorer.CurrentItem() as MediaDataEntry;
        Album = PhotoSphere.Explorer.DataSource as AlbumDataEntry;
        PhotoSphere.OnMediaChanged += PhotoSphere_OnMediaChanged;
        PhotoSphere.OnAlbumChanged += PhotoSphere_OnAlbumChanged;

        UpdateWithMedia();
    }

    void PhotoSphere_OnAlbumChanged(AlbumDataEntry album)
    {
        Album = album;

        UpdateWithMedia();
    }

    void PhotoSphere_OnMediaChanged(MediaDataEntry media)
    {
        Media = media;

        UpdateWithMedia();
    }

    void UpdateWithMedia()
    {
        // The album is checked first, so a missing album shows even when the media is missing too.
        if (Album == null) {
            InfoText.text = "Album: none";
            return;
        }
        if (Media == null) {
            InfoText.text = "Media: none";
            return;
        }

        string statue = "Idel";
        if (roomManager.Recording) {
            statue = "Recording...";
        } else if (tPlayer.Playing) {
            statue = "Playing...";
        }

        InfoText.text = string.Format("Album:{0}\nStatus:{1}", Album.title, statue);
    }

    public override void OnSelectCell()
    {
        base.OnSelectCell();
        // With no album or media the cells do nothing and the texts stay as they are.
        if (Album == null || Media == null) return;

        if (SelectedIndex == 0) {
            if (tPlayer.Playing) {
                // Playback is stopped before recording is toggled, so both don't run at once.
                tPlayer.StopPlay();
            }
            roomManager.TapRecordingButton(null);
        } else if (SelectedIndex == 1) {
            tPlayer.TapPlayButton(null);
        }

        UpdateWithMedia();
        // Refreshed after the tap so the cell labels show the new record and play states.
        UpdateButtonStatus();
    }

    void UpdateButtonStatus()
    {
        playCell.MainText.text = (tPlayer.Playing) ? "Stop Play" : "Play";
        recordCell.MainText.text = (roomManager.Recording) ? "Stop Record" : "Record";
    }
}
