/*
 * Supplies panorama items to a viewer. EmptyDataSource offers no items, VideoItem wraps a tag link
 * together with its owning album, and DataSourceExplorer reads a source's ItemsForExploration list
 * once and walks it with a current index. Navigation can peek (GetPrevItem, GetNextItem) or move
 * (PrevItem, NextItem), and with loop set both ends wrap around. The index starts at 0 and changes
 * only through the moving calls and the two Goto methods, which ignore targets outside the list.
 */
using System;
using System.Collections.Generic ;
using System.Linq;
using Evmeria.Tordelin.Models;

// 空数据源：不提供任何项
public class EmptyDataSource : IPanoImageItemDataSource
{
    public int Count(){ return 0; }
    public IPanoImageItem PanoImageItemAt(int idx){ return null; }
    public int IndexOfItem(IPanoImageItem item){ return -1; }
    /// <summary>
    /// DataSourceExplorer turns this null into an empty list.
    /// </summary>
    public List<IPanoImageItem> ItemsForExploration(){ return null; }
}

/// <summary>
/// 视频项类型
/// </summary>
public class VideoItem : IPanoImageItem
{
    /// <summary>
    /// VideoItem has no path or title of its own (both return empty strings), so callers reach the
    /// video through this tag link.
    /// </summary>
    public TagLinkDataEntry taglink;

    public VideoItem(TagLinkDataEntry entry, AlbumDataEntry owner)
    {
        taglink = entry;
        Album = owner;
    }

    public AlbumDataEntry Album { get; set ;}
    public string LocalPath(){ return  string.Empty; }
    public string Title() { return string.Empty ; }
}

/// <summary>
/// 遍历DataSource中的项
/// </summary>
public class DataSourceExplorer
{
    public DataSourceExplorer(IPanoImageItemDataSource source)
    {
        DataSource = source;
        // The list is read once here; the explorer never queries the source again. A null list is
        // replaced so every method can safely use items.Count.
        items = source.ItemsForExploration();
        if(items == null)
            items = new List<IPanoImageItem>();
    }
    public IPanoImageItemDataSource DataSource;
    /// <summary>
    /// Defaults to 0, so a new explorer's current item is the first item, or null when the list is
    /// empty.
    /// </summary>
    int CurrentItemIdx;
    public bool loop;
    List<IPanoImageItem> items;

    /// <summary>
    /// A null source also counts as local. The type checks are exact, so a subclass of FileExplorer
    /// would not match.
    /// </summary>
    public bool IsLocalSource()
    {
        return (DataSource == null || 
            DataSource.GetType() == typeof(EmptyDataSource) ||
            DataSource.GetType() == typeof(FileExplorer));
    }

    public IPanoImageItem CurrentPanoImage()
    {
        // Returns null when the index is out of range; for example, an empty list at index 0 gives
        // null.
        if (CurrentItemIdx < 0 || CurrentItemIdx >= items.Count())
            return null;
        return items[CurrentItemIdx];
    }
    /// <summary>
    /// With loop, stepping back from index 0 wraps to the last item, for example 5 items: 0 becomes
    /// 4. An empty list returns null.
    /// </summary>
    private IPanoImageItem PrevItem(bool changeIdx)
    {
        int idx = CurrentItemIdx - 1;
        if (idx < 0)
        {
            if (loop && items.Count() > 0)
                idx = items.Count() -1;
            else
                return null;
        }
        if(changeIdx)
            CurrentItemIdx = idx;
        return items[idx];
    }

    /// <summary>
    /// Peeks at the previous item without moving the index.
    /// </summary>
    public IPanoImageItem GetPrevItem()
    {
        return PrevItem(false);
    }

    /// <summary>
    /// Moves the index back and returns the item now current.
    /// </summary>
    public IPanoImageItem PrevItem()
    {
        return PrevItem(true);
    }

    public IPanoImageItem CurrentItem()
    {
        if (CurrentItemIdx < 0 || CurrentItemIdx >= items.Count)
            return null;
        return items[CurrentItemIdx];
    }

    /// <summary>
    /// With loop, stepping past the end wraps to 0, for example 5 items: 4 becomes 0. An empty list
    /// returns null.
    /// </summary>
    private IPanoImageItem NextItem(bool changeIdx)
    {
        // Without loop, calling this at the last item returns null and leaves the index unchanged.
        int idx = CurrentItemIdx + 1;
        if (idx >= items.Count())
        {
            if (loop && items.Count() > 0)
                idx = 0;
            else
                return null;
        }
        if (changeIdx)
            CurrentItemIdx = idx;

        return items[idx];
    }

    public IPanoImageItem GetNextItem()
    {
        return NextItem(false);
    }

    public IPanoImageItem NextItem()
    {
        return NextItem(true);
    }

    /// <summary>
    /// An invalid index returns null and keeps the current position.
    /// </summary>
    public IPanoImageItem GotoItemAtIndex(int idx)
    {
        if (idx < 0 || idx >= items.Count())
            return null ;
        CurrentItemIdx = idx;
        return items[idx];
    }

    public int IndexOfItem(IPanoImageItem item)
    {
        return items.IndexOf(item);
    }

    public int CurrentItemIndex()
    {
        return CurrentItemIdx;
    }

    public int NumberOfItems()
    {
        return items.Count();
    }

    /// <summary>
    /// Items not in the list give IndexOf -1 and are ignored, so the position stays where it was.
    /// </summary>
    public void GotoItem(IPanoImageItem item)
    {
        var idx = items.IndexOf(item);
        if (idx < 0 || idx >= items.Count())
            return;

        CurrentItemIdx = idx ;
    }

    /// <summary>
    /// An empty list compares 0 with -1, so this is false there.
    /// </summary>
    public bool AtLastItem()
    {
        return CurrentItemIdx == (items.Count() -1);
    }
}
