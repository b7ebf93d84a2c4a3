/*
 * Models a virtual-room status payload read from JSON with Newtonsoft.Json.
 * VirtualRoomStatus.FromJson builds the rooms and users dictionaries, and the OnDeserialized hooks
 * on VirtualRoom and OnlineStates then fill derived fields that the JSON does not carry. The
 * convenience properties treat the first entry of Rooms as the current room.
 * onlineUsersPlatformIds matches that room's onlineUsers ids against Users to collect their
 * platform ids.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Evmeria.Tordelin.Models
{
    public class OnlineStates
    {
        public string userId;

        public ThirdPartySns platform;
        public string platformId;
        public string recentAlbum;
        public string recentMedia;
        public VrAppUserState vrAppUserState;
        public long lastUpdateAt;

        /// <summary>
        /// Not serialized; it is filled after deserialization and only for Oculus users. If
        /// platformId does not parse as an unsigned number, TryParse leaves it 0.
        /// </summary>
        [JsonIgnore]
        public ulong OculusId;


        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            if (platform == ThirdPartySns.Oculus)
            {
                ulong.TryParse(platformId, out OculusId);
            }
        }

    }

	public class VirtualRoom
	{
		public string id;
		public string groupId;
        public List<string> onlineUsers;
		public int occupied;
		public long createdAt;
		public int emptyCheck;
        public Dictionary<string, string> seats;

        /// <summary>
        /// Holds the seat keys sorted with the default string comparer, so their order does not
        /// depend on how the dictionary enumerates.
        /// </summary>
        [JsonIgnore]
        public List<string> seatIds;

        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context) 
        {
            seatIds = new List<string>();
            foreach(string seatId in seats.Keys)
            {
                seatIds.Add(seatId);
            }
            seatIds.Sort();
        }

        /// <summary>
        /// Scans seats linearly, since their values are user ids, and returns the first matching
        /// seat key, or null when the user holds no seat.
        /// </summary>
        public string SeatIdForUser(string userId)
        {
            foreach (KeyValuePair<string, string>  pair in seats)
            {
                if( userId.Equals(pair.Value))
                {
                    return pair.Key;
                }
            }
            return null;
        }
	}

    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class VirtualRoomStatus
    {
        [JsonProperty("rooms")]
        public Dictionary<string, VirtualRoom> Rooms { get; set; }

        [JsonProperty("users")]
        public Dictionary<string, OnlineStates> Users { get; set; }

        static public VirtualRoomStatus FromJson(string json)
        {
            // Null JSON values are skipped rather than assigned, so those fields keep their
            // defaults.
            return JsonConvert.DeserializeObject<VirtualRoomStatus>(json, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            });
        }

        public VirtualRoom Room
        { 
            get 
            {
                if( Rooms.Count > 0)
                {
                    return Rooms.Values.First<VirtualRoom>();//rooms only 1 ele
                }
                return null;
            }
        }

        public string RoomId
        {
            get
            {
                if (Rooms.Count > 0)
                {
                    return Rooms.Keys.First<string>();//rooms only 1 ele
                }
                return null;
            }
        }

        public List<string> onlineUserIds 
        { 
            get 
            {
                if(Rooms.Count > 0)
                {
                    return Room.onlineUsers;
                }
                return null;
            }
        }
        /// <summary>
        /// Built on first read and then cached, so later changes to Room.onlineUsers or Users are
        /// not reflected. Every id in onlineUsers needs an entry in Users, or the indexer throws.
        /// </summary>
        List<string> _onlineUsersPlatformIds = null;
        public List<string> onlineUsersPlatformIds
        { 
            get 
            {
                if(_onlineUsersPlatformIds == null && Rooms.Count > 0)
                {
                    List<string> users = new List<string>();
                    foreach (string uid in Room.onlineUsers)
                    {
                        var u = Users[uid];
                        users.Add(u.platformId);
                        _onlineUsersPlatformIds = users;
                    }
                }
                return _onlineUsersPlatformIds;
            }
        }

        public bool IsInRoom 
        { 
            get
            {
               return Rooms.Count > 0;
            }
        }

    }
}
