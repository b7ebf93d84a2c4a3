// Stand-in for Oculus.Platform.Models: the plain data the platform stand-in answers with.
using System;
using System.Collections.Generic;

namespace Oculus.Platform.Models
{
	public class Error
	{
		public readonly string Message;
		public Error(string message) { Message = message; }
	}

	public class User
	{
		public ulong ID;
		public string OculusID, ImageURL = string.Empty, SmallImageUrl = string.Empty, InviteToken, Presence, PresenceStatus;
		/// <summary>
		/// Users here get an OculusID made from their id and empty image URLs, not platform profile
		/// data.
		/// </summary>
		internal static User For(ulong id) { return new User { ID = id, OculusID = "user" + id }; }
	}

	public class UserProof { public string Value; }
	public class Purchase { public ulong ID; public string Sku; public DateTime GrantTime; }
	public class PurchaseList : List<Purchase> { }
	public class Product { public string Sku; }
	public class ProductList : List<Product> { }

	public class NetworkingPeer
	{
		public readonly ulong ID;
		public readonly PeerConnectionState State;
		public NetworkingPeer(ulong id, PeerConnectionState state) { ID = id; State = state; }
	}

	public class Packet
	{
		readonly byte[] bytes;
		public readonly ulong SenderID;
		internal Packet(ulong sender, byte[] b) { SenderID = sender; bytes = b; }
		public ulong Size { get { return (ulong)bytes.Length; } }
		public ulong ReadBytes(byte[] dest) { int n = Math.Min(dest.Length, bytes.Length); Array.Copy(bytes, dest, n); return (ulong)n; }
	}
}
