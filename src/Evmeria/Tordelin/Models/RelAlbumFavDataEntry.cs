/*
 * Records that an account favorited an album, with an order.
 */
namespace Evmeria.Tordelin.Models
{
	public class RelAlbumFavDataEntry : BaseDataEntry
	{
		public string favedAccId;
		public string targetAlbumId;
		public int favOrder;
	}
}
