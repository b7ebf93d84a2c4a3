/*
 * Resolves a YouTube link to a playable URL through a LuaVideoParser found in the scene. The
 * constructor extracts the video id and caches the parser in a static field shared by all
 * instances. DoInBackground asks the parser for the video's resources and keeps those that pass
 * isPreferedResolution. YouTubeUrlDecipher then picks the target resolution or the next lower one.
 * Any exception becomes error text and leaves ResultUrl null.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Evmeria.Youtube.Support;
using Evmeria.Youtube.Utils;
using HtmlAgilityPack;
using Evmeria.Tordelin.Models;

/// <summary>
/// YouTube解析：Lua库版本：使用Apollo.Youtube.Support
/// </summary>
public class LuaYoutubeDecodeBackend
{
	public LuaYoutubeDecodeBackend (string linkUrl, int resolution)
	{
        LinkUrl = linkUrl;
        vid = YtbExt.extract_video_id(linkUrl);
        targetResolution = resolution;
        // The scene search runs only while the shared static is null; later instances reuse the
        // found parser.
        if (videoParser == null)
            videoParser = GameObject.FindObjectOfType<LuaVideoParser>();
	}
    public string ResultUrl;
    public string error;
    public string LinkUrl ;
    private int targetResolution;
    private static LuaVideoParser videoParser;
    public string vid;

    public void DoInBackground()
    {
        try
        {
            var extracted = videoParser.FindVideoRes(vid);
            List<ResolutionAndResource> allVideoResources = new List<ResolutionAndResource>();
            foreach (var vres in extracted) {
                var szVideo = new ResolutionAndResource (vres.resTag, vres.url);
                // Resources whose quality is not preferred are skipped before selection.
                if(!ResolutionAndResource.isPreferedResolution(szVideo.quality))
                    continue;

                allVideoResources.Add (szVideo);
            }

            // A null selection leaves ResultUrl null without setting error.
            ResolutionAndResource urlAndResource = YouTubeUrlDecipher.GetVideoUrlResources (allVideoResources,
                                                                                            targetResolution,
                                                                                            ResolutionAndResource.FallbackType.NEXT_LOWEST_RESOLUTION);
            if(urlAndResource != null)
                ResultUrl = urlAndResource.url;
        }
        catch(Exception e)
        {
            TordelinPlugin.LogWarn(e.Message);
            error = e.Message;
        }
    }
    public void OnPost ()
    {
    }
}
