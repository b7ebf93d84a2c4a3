/*
 * Account profile record holding display name, avatar file, bio, follow counts and album counts,
 * serialized with Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace Evmeria.Tordelin.Models {
    public class AccountDataEntry : BaseDataEntry
    {
        public string userName;
        public FileDataEntry avatar;
        public string userBio;

        public int followingNum;
        public int followedNum;
        public int albumCount;
        public int favAlbumCount;
    }
}
