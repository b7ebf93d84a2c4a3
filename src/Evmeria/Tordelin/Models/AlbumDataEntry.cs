/*
 * An album record from the server that also acts as a pano item and as an indexed list of its
 * media. The availability flags only read the availableTagTypes strings, while tag links are
 * fetched on demand. CheckTagLinkExists loads the album's own link, and QueryMediaTagLink attaches
 * links to each MediaDataEntry on a background task before calling back on the main thread.
 * BuildRelationship must run after medias is assigned so each media points back at this album.
 * UpdateMediaFiles and Refresh merge newer server data into this instance instead of replacing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using Newtonsoft.Json;
using Evmeria.Tordelin.Api;
using BestHTTP;
using Evmeria.Tordelin;

namespace Evmeria.Tordelin.Models
{

    public class AlbumDataEntry : BaseDataEntry, IPanoImageItem, IPanoImageItemDataSource
    {
        public string title;
        public string moreDesc;
        public string tags;

        public AccountDataEntry createdBy;
        public string createdById;
        public string creditAuthors;
        public string privacy;

        public FileDataEntry coverFile;
        public List<MediaDataEntry> medias;
        public List<string> mediaIdsOnly;

        public List<RecommendAlbumDataEntry> recomms;

        public string favId;
        public int viewCount;
        public int webviewCount;
        public int favCount;
        public FavCountersDataEntry favCounters;
        public string favEmojiChars;
        public bool stereoContent;

        public List<string> mediaHasAudio;
        public List<string> availableTagTypes;

        public int totalNum;
        public int premiumNum;
        #region taglink for pano 

        public bool MediaHasAudio
        {
            get
            {
                return mediaHasAudio != null && mediaHasAudio.Count > 0;
            }
        }

        /// <summary>
        /// These flags check only the server's availableTagTypes strings; they say nothing about
        /// tag links already loaded into medias.
        /// </summary>
        public bool HasVideo
        {
            get
            {
                return availableTagTypes != null && availableTagTypes.Contains("Link_YouTube_Video");
            }
        }

        public bool HasHotspot
        {
            get
            {
                return availableTagTypes != null && availableTagTypes.Contains("Pano_Hotspot");
            }
        }

        public bool HasNarrationHint
        {
            get
            {
                return availableTagTypes != null && availableTagTypes.Contains("Binary_Audio_Hint_Narration");
            }
        }

        public bool HasBgmHint
        {
            get
            {
                return availableTagTypes != null && availableTagTypes.Contains("Binary_Audio_Hint_BGM");
            }
        }

        /// <summary>
        /// Gives false for both a missing and an empty list. UpdateMediaFiles uses it to choose
        /// between adopting the other album's list and merging into the current one.
        /// </summary>
        public bool MediaLoaded
        {
            get
            {
                return medias != null && medias.Count != 0;
            }
        }
        #endregion

        #region IPanoImageItem
        public string Title()
        {
            // A title of "-" counts as no title, so both "-" and null give an empty string.
            if (title == null || title.Equals("-"))
            {
                return string.Empty;
            }
            return title;
        }

        public string LocalPath()
        {
            return null;
        }
        #endregion

        #region IPanoImageItemDataSource
        public int Count()
        {
            if (medias == null)
            {
                return 0;
            }
            return medias.Count;
        }

        /// <summary>
        /// idx must lie in 0..Count()-1, because the List indexer throws outside that range. Null
        /// comes back only when medias is missing.
        /// </summary>
        public IPanoImageItem PanoImageItemAt(int idx)
        {
            if (medias == null)
            {
                return null;
            }
            return medias[idx];
        }

        public int IndexOfItem(IPanoImageItem item)
        {
            if (medias == null)
            {
                return -1;
            }
            // An item that is not a MediaDataEntry becomes null through the cast, so the search
            // gives -1 unless medias holds a null entry.
            return medias.IndexOf(item as MediaDataEntry);
        }
        #endregion

        /// <summary>
        /// Any video item always comes first. With a video tag link and three medias the list has
        /// four items, and the media start at index 1.
        /// </summary>
        public List<IPanoImageItem> ItemsForExploration()
        {
            var items = new List<IPanoImageItem>();

            // HasVideoTaglink reads only the album's own _tagLinkData, so a link borrowed from
            // medias through TagLinkData never adds a video item.
            if (HasVideoTaglink)
            {
                // add vidoe as a new item
                items.Add(new VideoItem(this._tagLinkData, this));
            }
            if (medias != null)
            {
                items.AddRange(medias.Cast<IPanoImageItem>());
            }
            return items;
        }


        #region taglink
        private TagLinkDataEntry _tagLinkData;
        public TagLinkDataEntry TagLinkData
        {
            // With no link of its own, the album falls back to the first media's link only. If
            // only the second media carries a link, MediaHasTagLinkData is true, yet this getter
            // returns null.
            get
            {
                // check if media tag link data avaiable
                if (_tagLinkData == null && MediaHasTagLinkData)
                {
                    if (medias.Count > 0 && medias[0].TagLinkData != null)
                    {
                        return medias[0].TagLinkData;
                    }
                    return null;
                }
                return _tagLinkData;
            }
            set
            {
                _tagLinkData = value;
            }
        }

        public bool HasVideoTaglink
        {
            get
            {
                // Needs the album's own link, with attached media of source type Video; links held
                // by individual media are not consulted.
                return _tagLinkData != null
                    && _tagLinkData.Media != null
                    && _tagLinkData.Media.SourceType == AtmSourceType.Video;
            }
        }

        public bool MediaHasTagLinkData {
            get {
                if (medias == null) {
                    return false;
                }
                foreach (MediaDataEntry m in medias) {
                    if (m.TagLinkData != null) {
                        return true;
                    }
                }
                return false;
            }
        }

        public TagLinkDataEntry FirstMediaTagLinkData {
            get {
                if (medias == null) {
                    return null;
                }
                if (medias.Count > 0 && medias[0].TagLinkData != null) {
                    return medias[0].TagLinkData;
                } 
                return null;
            }
        }

        private List<TagLinkDataEntry> _allhotspots;

        /// <summary>
        /// Computed once and cached. Links attached to media later, for example when
        /// QueryMediaTagLink finishes after the first call, never appear in the cached list.
        /// </summary>
        public List<TagLinkDataEntry> AllHotspotTaglinks()
        {
            if (_allhotspots == null)
            {
                _allhotspots = TaglinksWithType(TagLinkObjectType.Pano_Hotspot);
            }
            return _allhotspots;
        }

        private List<TagLinkDataEntry> TaglinksWithType(TagLinkObjectType type)
        {
            List<TagLinkDataEntry> results = new List<TagLinkDataEntry>();

            if (medias == null)
            {
                return results;
            }

            foreach (var media in medias)
            {
                foreach (var tagLink in media.TagLinks)
                {
                    if (tagLink.ObjectType == type)
                    {
                        results.Add(tagLink);
                    }
                }
            }
            return results;
        }

        public bool ContainsTaglinkWithType(TagLinkObjectType type)
        {
            if (medias == null)
            {
                return false;
            }

            foreach (var media in medias)
            {
                if (media.TagLinks != null)
                {
                    foreach (var t in media.TagLinks)
                    {
                        if (t.ObjectType == type)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;

        }

        public delegate void TagLinkExistDelegate(bool exist, TagLinkDataEntry data);
        /// <summary>
        /// tagLinkChecked is set once the album request has answered, even with no data.
        /// mediaTagLinkChecked is set only after the per-media results have been stored.
        /// </summary>
        public bool tagLinkChecked;
        public bool mediaTagLinkChecked;

        // query taglink
        public void CheckTagLinkExists(TagLinkExistDelegate callback)
        {
            if (tagLinkChecked)
            {
                callback.Invoke(TagLinkData != null, TagLinkData);
                return;
            }
            ApiCentral.SendGetTagLinkRequest(id, (req, resp, data) =>
                {
                    TagLinkData = data;
                    tagLinkChecked = true;
                    if (data != null)
                    {
                        data.Owner = this;
                    }
                    // The reported value comes from the TagLinkData getter, so a null server
                    // answer can still report true when the first media carries a link.
                    callback.Invoke(TagLinkData != null, TagLinkData);
                }
            );
        }

        public void QueryMediaTagLink(Action<AlbumDataEntry> callback)
        {
            // A second call made before the first response has been processed still sees the flag
            // as false and sends another request.
            if (mediaTagLinkChecked)
            {
                callback(this);
                return;
            }

            string[] mediaIds = mediaIdsOnly.ToArray();
            // The lookup is built from medias before the request is sent, so media added while the
            // request is in flight receive no links.
            var idToMedia = medias.ToLookup(media => media.id);

            ApiCentral.SendQueryMediaTagLinkRequest(mediaIds, (req, resp, d) => {
                
                processMediaTaglinkResponse(medias.ToArray(), idToMedia, d, ()=>{
                    mediaTagLinkChecked = true;
                    callback(this);
                });
            });
        }

        private void processMediaTaglinkResponse(
            MediaDataEntry[] allMedia,
            ILookup<string, MediaDataEntry> idToMedia,
            TagLinkDataEntry[] d,
            Action cb)
        {
            // The media lists are changed on a background task; only cb is handed back to the main
            // thread.
            BackgroundTask.ExecuteConcurrent(background_task =>
            {
                // mark media taglink was checked
                foreach (var m in allMedia)
                {
                    m.tagLinkChecked = true;
                }
                if (d != null && d.Length > 0)
                {
                    // save taglink item into corresponding media item
                    foreach (var tl in d)
                    {
                        if (tl.binContent != null)
                        {
                            tl.binContent.FileExt = ".mp3";
                        }
                        // An ownerId that matches no media gives an empty group, and the link is
                        // dropped. An id shared by two media entries gives two copies.
                        var ms = idToMedia[tl.ownerId];
                        foreach (var m in ms)
                        {
                            // Each receiving media gets its own shallow copy, so setting Owner for
                            // one media leaves the link held by another untouched.
                            var tl_shallow = tl.ShallowCopy();
                            tl_shallow.Owner = m;
                            m.TagLinks.Add(tl_shallow);
                        }
                    }
                }

                MainThreadTask.ExecuteConcurrent(main_thread_task =>
                {
                    cb();
                });
            }, null);
        }
        #endregion

        /// <summary>
        /// Each media's Album back reference is set before that media's own BuildRelationship runs.
        /// </summary>
        public void BuildRelationship()
        {
            if (medias == null)
            {
                return;
            }

            foreach (var m in medias)
            {
                m.Album = this;
                m.BuildRelationship();
            }
        }


        public bool HasPremiumContents {
            get {
                return premiumNum > 0;
            }
        }

        #region Update
        public void UpdateMediaFiles(AlbumDataEntry otherAlbum)
        {
            if (!this.MediaLoaded)
            {
                // When nothing is loaded yet, the other album's list object is taken as is.
                // Relationships are then rebuilt so each media points at this album rather than at
                // otherAlbum.
                medias = otherAlbum.medias;
                this.BuildRelationship();
                return;
            }
            // Matching is by id. When otherAlbum has duplicate ids, only the first match is used,
            // and media present only in otherAlbum are not added.
            var otherMap = otherAlbum.medias.ToLookup(m => m.id);
            foreach (var m in medias)
            {
                // A media the server no longer lists keeps its files.
                var src_m = otherMap[m.id].FirstOrDefault();
                if (src_m != null)
                    m.UpdateMediaFiles(src_m);
            }
        }

        public void Refresh(Action<AlbumDataEntry> callback)
        {
            // The callback runs whether or not an album came back, always with this instance,
            // which stays unchanged when album is null.
            ApiCentral.SendGetAlbumRequest(
            this.id,
            (req, resp, album) => {
                if (album != null)
                {
                    this.UpdateMediaFiles(album);
                }

                if (callback != null)
                {
                    callback(this);
                }
            },
            false
            );
        }

        #endregion
    }

}
