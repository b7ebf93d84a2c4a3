/*
 * One favorite, linking an account to a target album with emoji characters.
 */
namespace Evmeria.Tordelin.Models {
    public class FavDataEntry : BaseDataEntry {
		public string favedAccId;
		public string targetAlbumId;
		public int favOrder;
		public string emojiChars;

    }
}
