/*
 * One page of media entries, paired with a next string.
 */
namespace Evmeria.Tordelin.Models
{
	using System.Collections.Generic;

	public class PagedMediaData
	{
		public List<MediaDataEntry> medias;
		public string next;
	}
}
