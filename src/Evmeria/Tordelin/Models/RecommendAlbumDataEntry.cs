/*
 * Recommended album summary used as a pano item; Title returns the raw title and LocalPath returns
 * null.
 */
namespace Evmeria.Tordelin.Models {
    public class RecommendAlbumDataEntry : BaseDataEntry, IPanoImageItem {
		public string title;
		public FileDataEntry coverFile;

		public string Title() {
			return title;
		}

		public string LocalPath() {
			return null;
		}
    }
}
