using System;
using UnityEngine;

/// <summary>
/// Shows a data source's items page by page, one item per cell; cells past the last item are
/// hidden. Reaching the last loaded page of a feed asks the feed for its next server page. Every
/// page change or data refresh raises OnPageChanged.
/// </summary>
public class PageView : MonoBehaviour
{
	public PanoCell[] Cells;

	public event Action<PageView, int> OnPageChanged;
	public event Action<PageView, PanoCell> OnCellTapped;

	public IPanoImageItemDataSource DataSource { get; private set; }
	public int Page { get; private set; }

	private IPanoImageItem selectedItem;

	void Awake()
	{
		// Cells stay hidden until a source gives them items.
		foreach (PanoCell cell in Cells) {
			cell.OnTapCallback += OnTapCell;
			cell.gameObject.SetActive (false);
		}
	}

	void OnTapCell(PanoCell cell)
	{
		if (OnCellTapped != null) {
			OnCellTapped (this, cell);
		}
	}

	int Count {
		get { return DataSource == null ? 0 : DataSource.Count (); }
	}

	int PageSize {
		get { return Math.Max (1, Cells.Length); }
	}

	int LastPage {
		get { return Math.Max (0, (Count - 1) / PageSize); }
	}

	public bool hasPrevPage()
	{
		return Page > 0;
	}

	public bool hasNextPage()
	{
		return Page < LastPage;
	}

	/// <summary>
	/// "page/pages", e.g. "2/5"; null while the source has no items.
	/// </summary>
	public string BottomText {
		get { return Count > 0 ? string.Format ("{0}/{1}", Page + 1, LastPage + 1) : null; }
	}

	/// <summary>
	/// With reload the view starts at the first page and a remote source is reloaded (a search
	/// source opens the keyboard). The local source's scan results refresh the view when they come.
	/// </summary>
	public void SetDataSource(IPanoImageItemDataSource source, bool reload)
	{
		RemoteDataSource remote = DataSource as RemoteDataSource;
		if (remote != null) {
			remote.OnDataChanged -= OnRemoteDataChanged;
		}
		DataSource = source;
		remote = source as RemoteDataSource;
		if (remote != null) {
			remote.OnDataChanged += OnRemoteDataChanged;
		}
		FileExplorer fe = source as FileExplorer;
		if (fe != null) {
			fe.ScanCompletionAction = files => {
				if (DataSource == fe)
					Refresh ();
			};
		}
		ShowPage (reload ? 0 : Page);
		if (reload && remote != null) {
			remote.Reload (false, null);
		}
	}

	public void NextPage()
	{
		if (hasNextPage ())
			ShowPage (Page + 1);
	}

	public void PrevPage()
	{
		if (hasPrevPage ())
			ShowPage (Page - 1);
	}

	public void ToFirstPage()
	{
		ShowPage (0);
	}

	public void ToLastPage()
	{
		ShowPage (LastPage);
	}

	/// <summary>
	/// Highlights the item's cell and turns to its page; an item not in the source only clears the
	/// highlight.
	/// </summary>
	public void SelectItem(IPanoImageItem item)
	{
		selectedItem = item;
		int idx = (DataSource == null || item == null) ? -1 : DataSource.IndexOfItem (item);
		ShowPage (idx >= 0 ? idx / PageSize : Page);
	}

	void OnRemoteDataChanged(RemoteDataSource s)
	{
		Refresh ();
	}

	void Refresh()
	{
		ShowPage (Page);
	}

	void ShowPage(int page)
	{
		Page = Mathf.Clamp (page, 0, LastPage);
		for (int i = 0; i < Cells.Length; i++) {
			PanoCell cell = Cells [i];
			int idx = Page * PageSize + i;
			bool shown = idx < Count;
			cell.gameObject.SetActive (shown);
			if (shown) {
				cell.setItem (DataSource.PanoImageItemAt (idx));
				cell.SetSelected (cell.item == selectedItem);
			}
		}
		FeedSource feed = DataSource as FeedSource;
		if (feed != null && Count > 0 && Page == LastPage) {
			feed.NextPage (Refresh);
		}
		if (OnPageChanged != null) {
			OnPageChanged (this, Page);
		}
	}
}
