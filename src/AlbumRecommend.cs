/*
 * Fills the child PanoCell views with the current album's recommendations and passes taps on them
 * to a listener. Awake collects the cells once and subscribes to each cell's tap callback.
 * SetRecommendForAlbum stores the album and refreshes the cells, so cell i shows recommendation i
 * and the remaining cells are hidden.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Evmeria.Tordelin.Models;

public class AlbumRecommend : MonoBehaviour
{

	[NonSerialized]
	private AlbumDataEntry album;
    public delegate void OnTapAlbumRecommendCallback(RecommendAlbumDataEntry ra);
    public OnTapAlbumRecommendCallback OnTapAlbumRecommend;
    private List<PanoCell> Cells;

	void Awake()
	{
		PanoCell[] cellArray = GetComponentsInChildren<PanoCell>();
		Cells = new List<PanoCell>( cellArray );
		foreach (PanoCell cell in Cells) {
			cell.OnTapCallback += OnTapCell;
		}
	}
	// Use this for initialization
	void Start ()
	{
	}

	public void SetRecommendForAlbum(AlbumDataEntry entry)
	{
		album = entry;
		UpdateCells ();
	}

	void UpdateCells()
	{
		for (int i = 0; i < Cells.Count; i++) {
			PanoCell cell = Cells [i];
			// Every cell is hidden when the album or its list is null; otherwise only cells past
			// the list's end are hidden. For example, 5 cells and 3 recommendations hide cells 3
			// and 4.
			if (album == null || album.recomms == null || i >= album.recomms.Count) {
				cell.gameObject.SetActive (false);
			} else {
				RecommendAlbumDataEntry rEntry = album.recomms [i];
				cell.gameObject.SetActive (true);
				cell.setItem (rEntry);
			}
		}
	}

	void OnTapCell(PanoCell cell) 
	{
		// The as-cast gives null for any other item type, which silently drops the tap.
		RecommendAlbumDataEntry item = cell.item as RecommendAlbumDataEntry;
		if (this.OnTapAlbumRecommend != null && item != null) {
			this.OnTapAlbumRecommend (item);
		}
	}
}
