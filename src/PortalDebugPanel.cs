/*
 * Debug panel for the portals (hotspot taglinks) of the current album. It shows the album title
 * and portal count, mirrors the values of the portal being edited on each physics step, and on row
 * 4 uploads every taglink's hotspot metadata. The static EditingPortal is shared with the adjust
 * cells, which read and change the portal it holds. The upload reads four lines from a config file
 * and sends one request per taglink. It then counts replies on the main thread until all are in,
 * showing progress in PortalInfo.
 */
using Evmeria;
using Evmeria.Tordelin.Api;
using Evmeria.Tordelin.Models;
using BestHTTP;
using BestHTTP.Authentication;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.VR;

public class PortalDebugPanel : ListPanel
{
    public PhotoShpereBase PhotoShpere;

    [Header("Text Objects")]
    public Text PortalText;
    public Text DepthText;
    public Text ScaleText;
    public Text YawText;
    public Text PitchText;

    [Header("Album Info")]
    public Text AlbumTitle;
    public Text PortalInfo;


    private static Portal _editingPortal;
    /// <summary>
    /// The setter moves the selection mark: the previous portal is deselected before the new one is
    /// selected, and assigning null just clears it.
    /// </summary>
    public static Portal EditingPortal
    {
        get
        {
            return _editingPortal;
        }

        set
        {
            if (null != _editingPortal)
            {
                _editingPortal.SetSelected(false);
            }
            _editingPortal = value;
            if (null != _editingPortal)
            {
                _editingPortal.SetSelected(true);
            }
        }
    }

    /// <summary>
    /// Taken from the sphere's explorer at Start and replaced on each album change. It is null when
    /// the data source is not an AlbumDataEntry.
    /// </summary>
    private AlbumDataEntry Album;
    
    //for updating taglinks:
    private int finishCount = 0;
    private int totalCount = 0;
    private int failedCount = 0;

    /// <summary>
    /// True while uploads are in flight. It blocks a second upload and makes UpdateAlbumInfo show
    /// progress instead of the count.
    /// </summary>
    private bool Updating = false;

    void Start()
	{
        Album = PhotoShpere.Explorer.DataSource as AlbumDataEntry;

        //information panel
		UpdateAlbumInfo ();

		// Album switches reset the edited portal and refresh the info text through this handler.
		PhotoShpere.OnAlbumChanged += PhotoShpere_OnAlbumChanged;
	}

	void PhotoShpere_OnAlbumChanged (AlbumDataEntry album)
	{
		Album = album;
        EditingPortal = null;
		UpdateAlbumInfo ();
	}

    void UpdateAlbumInfo()
    {
        if (null != Album)
		{
			AlbumTitle.text = string.Format("Album: {0}", Album.title);
			var allTaglinks = Album.AllHotspotTaglinks();
			PortalInfo.text = string.Format ("Portal Count:{0}", allTaglinks.Count);
		}
		else
		{
			AlbumTitle.text = "Album: none";
			PortalInfo.text = "Portal Count: 0";
		}

        // Progress replaces the count text. For example, 3 of 10 done with 1 failure shows
        // "Updating: 3/10(1 failed)".
        if (Updating)
        {
            var info = string.Format("Updating: {0}/{1}", finishCount, totalCount);
            if (failedCount > 0)
            {
                info += string.Format("({0} failed)", failedCount);
            }
            PortalInfo.text = info;
        }
    }

	void FixedUpdate()
    {


        if (null != EditingPortal)
        {
            var hotspot = EditingPortal.hotspot;
            // Falls back to the hotspot id when the title is null or empty.
            var title = string.IsNullOrEmpty(hotspot.title) ? hotspot.id : hotspot.title;
            PortalText.text = string.Format("Portal: {0}", title);
            DepthText.text = string.Format("Depth: {0:F}", hotspot.srcDepth);
            ScaleText.text = string.Format("Scale: {0:F}", hotspot.srcScale);
            YawText.text = string.Format("X: {0:F}", hotspot.srcYaw);
            PitchText.text = string.Format("Y: {0:F}", hotspot.srcPitch);
        }
        else
        {
            PortalText.text = "Portal: null";
            DepthText.text = "Depth: 0";
            ScaleText.text = "Scale: 0";
            YawText.text = "X: 0";
            PitchText.text = "Y: 0";
        }

    }


    public override void OnSelectCell()
    {
		base.OnSelectCell();
		if (SelectedIndex == 4 && null != Album)
		{
            if (Updating)
            {
                return;
            }

			var cfgPath = Path.Combine(TordelinPluginBase.ExtDcimPath, "Tordelin/sysadmin.cfg");
			if (!File.Exists(cfgPath))
			{
				TordelinPlugin.LogDebug("file not exist:" + cfgPath);
				PortalInfo.text = "ERROR: No admin";
				return;
			}

			string[] lines;
			try {
				lines = File.ReadAllLines(cfgPath);
			} catch(System.UnauthorizedAccessException ex) {
				PortalInfo.text = "ERROR: Unauthorized Access";
				return;
            } catch (System.Exception ex)
            {
                PortalInfo.text = "ERROR: read sysadmin.cfg failed.";
                return;
            }

			if (lines.Length < 4) {
				PortalInfo.text = "ERROR: Invalid sysadmin.cfg file";
				return;
			}

            var apiAccessUsername = lines[0];
            var apiAccessPassword = lines[1];
            var userAccessToken = lines[2];
            var userRefreshToken = lines[3];

            var allTaglinks = Album.AllHotspotTaglinks();

            // The counters are reset before any request goes out, because each reply increments
            // them.
            finishCount = 0;
            failedCount = 0;
            totalCount = allTaglinks.Count;

            // With no taglinks, Updating is never set, since no reply would arrive to clear it.
            if (totalCount == 0)
            {
                PortalInfo.text = "Done: 0/0";
                return;
            }

            // Set before sending, so a second confirm during the upload returns early.
            Updating = true;
            UpdateAlbumInfo();

            foreach (var tl in allTaglinks) {
				var portal = tl.Hotspot;

				// Null fields are left out of the serialized hotspot, which is sent as the "meta"
				// form field.
				var json = JsonConvert.SerializeObject (portal, new JsonSerializerSettings () {
					NullValueHandling = NullValueHandling.Ignore
				});
				var formData = new Dictionary<string,string> {
					{ "meta", json }
				};
				var req = ApiCentral.MediaTaglinkUpdate (tl.id, formData, delegate (HTTPRequest originalRequest, HTTPResponse response) 
                {
                    // The reply is handed to MainThreadTask, so the counters and UI text are
                    // updated from there.
                    MainThreadTask.ExecuteConcurrent((task) =>
                    {
                        OnMediaTaglinkUpdateDone(originalRequest, response);
                    });

                    
				});
				req.Credentials = new Credentials (apiAccessUsername, apiAccessPassword);
				ApiCentral.SetServiceUserAuthHeader (req, userAccessToken, userRefreshToken);
				req.Send ();
			}
		}
    }

    void OnMediaTaglinkUpdateDone(HTTPRequest req, HTTPResponse response)
    {
        // A null response counts as a failure, the same as a non-success status.
        finishCount++;

        if (null == response || !response.IsSuccess)
        {
            failedCount++;
            TordelinPlugin.LogDebug("taglink updating failed");
            ApiCentral.DebugHTTPRequest(req, response);
        }

        UpdateAlbumInfo();

        // Only the reply that brings finishCount up to totalCount clears Updating and shows the
        // final line, for example "Done: 10/10(2 failed)".
        if (finishCount == totalCount)
        {
            Updating = false;
            var info = string.Format("Done: {0}/{1}", finishCount, totalCount);
            if (failedCount > 0)
            {
                info += string.Format("({0} failed)", failedCount);
            }

            PortalInfo.text = info;
        }
    }

}
