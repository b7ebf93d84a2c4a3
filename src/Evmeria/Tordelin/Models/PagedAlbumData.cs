/*
 * One page of albums, paired with a next string.
 */
namespace Evmeria.Tordelin.Models
{
	using System.Collections.Generic;

	public class PagedAlbumData
	{
		public List<AlbumDataEntry> albums;
		public string next;
	}
}
