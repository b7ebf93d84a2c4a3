// Stand-in for the Oculus Platform SDK (Oculus.Platform): sign-in, entitlement and store answers, queued and delivered on the main thread by Callback.RunCallbacks().
using System;
using System.Collections.Generic;
using UnityEngine;
using Oculus.Platform.Models;

namespace Oculus.Platform
{
	public enum PeerConnectionState { Unknown, Connected, Timeout, Closed }
	public enum SendPolicy { Unreliable, Reliable }

	public static class Core
	{
		// Host/test-facing: the user whose calls these are; a test switches it to act as another peer in this process.
		public static ulong CurrentUserID = 1000000000000001;
		public static void Initialize(string appId) { }
	}

	public static class Callback
	{
		static readonly Queue<KeyValuePair<ulong, Action>> pending = new Queue<KeyValuePair<ulong, Action>>();
		internal static void Post(ulong owner, Action a) { lock (pending) pending.Enqueue(new KeyValuePair<ulong, Action>(owner, a)); }
		// Host-facing: call once per frame on the main thread; delivers what was queued before the call, each as its owner user.
		public static void RunCallbacks()
		{
			int n;
			lock (pending) n = pending.Count;
			while (n-- > 0)
			{
				KeyValuePair<ulong, Action> e;
				lock (pending) e = pending.Dequeue();
				ulong me = Core.CurrentUserID;
				Core.CurrentUserID = e.Key;
				try { e.Value(); } catch (Exception ex) { Debug.LogException(ex); }
				finally { Core.CurrentUserID = me; }
			}
		}
	}

	public class Message
	{
		public delegate void Callback(Message message);
		static ulong lastId;
		internal object data;
		internal Error error;
		public ulong RequestID { get; private set; }
		internal Message() { RequestID = ++lastId; }
		public bool IsError { get { return error != null; } }
		public Error GetError() { return error; }
		public Purchase GetPurchase() { return data as Purchase; }
		public PurchaseList GetPurchaseList() { return data as PurchaseList; }
		public ProductList GetProductList() { return data as ProductList; }
	}

	public class Message<T> : Message
	{
		public new delegate void Callback(Message<T> message);
		public T Data { get { return data is T t ? t : default(T); } }
		internal Message(T d, Error e = null) { data = d; error = e; }
	}

	public class Request
	{
		internal readonly Message message;
		internal readonly ulong owner = Core.CurrentUserID;
		internal Request(Message m) { message = m; }
		// The answer comes on the frame after the next, as a round trip's would (an object made with the request has run its Start).
		public Request OnComplete(Message.Callback cb) { Callback.Post(owner, () => Callback.Post(owner, () => cb(message))); return this; }
		internal static Request<T> Ok<T>(T data) { return new Request<T>(new Message<T>(data)); }
		internal static Request<T> Fail<T>(string msg) { return new Request<T>(new Message<T>(default(T), new Error(msg))); }
	}

	public class Request<T> : Request
	{
		internal Request(Message<T> m) : base(m) { }
		public Request<T> OnComplete(Message<T>.Callback cb) { base.OnComplete(m => cb((Message<T>)m)); return this; }
	}

	public static class Entitlements
	{
		// The licence check: this stand-in never finds an entitlement.
		public static Request IsUserEntitledToApplication() { return Request.Fail<object>("User is not entitled to this application."); }
	}

	public static class Users
	{
		public static Request<User> GetLoggedInUser() { return Request.Ok(User.For(Core.CurrentUserID)); }
		public static Request<User> Get(ulong id) { return Request.Ok(User.For(id)); }
		public static Request<UserProof> GetUserProof() { return Request.Ok(new UserProof { Value = Guid.NewGuid().ToString("N") }); }
		public static Request<string> GetAccessToken() { return Request.Ok("OC" + Core.CurrentUserID + "|" + Guid.NewGuid().ToString("N")); }
	}

	// The store: no purchases and checkout never buys; only a test's own TestSetPurchase adds one.
	public static class IAP
	{
		static readonly PurchaseList purchases = new PurchaseList();
		static ulong lastId;
		public static void TestSetPurchase(string sku) { purchases.Add(new Purchase { ID = ++lastId, Sku = sku, GrantTime = DateTime.Now }); }
		public static Request<PurchaseList> GetViewerPurchases() { var l = new PurchaseList(); l.AddRange(purchases); return Request.Ok(l); }
		public static Request<ProductList> GetProductsBySKU(string[] skus)
		{
			var l = new ProductList();
			foreach (var s in skus) l.Add(new Product { Sku = s });
			return Request.Ok(l);
		}
		public static Request<Purchase> LaunchCheckoutFlow(string sku) { return Request.Fail<Purchase>("Checkout cancelled: no purchase."); }
		public static Request ConsumePurchase(string sku)
		{
			int n = purchases.RemoveAll(p => p.Sku == sku);
			return n > 0 ? (Request)Request.Ok(true) : Request.Fail<bool>("No purchase of " + sku + " to consume.");
		}
	}
}
