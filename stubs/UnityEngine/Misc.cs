// Stand-in for the Unity engine's attributes, UnityEngine.VR (device name, eye size, tracked poses) and UnityEngine.Events (UnityEvent, UnityAction).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	// AddComponent adds the required component first when it is missing
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute { public readonly Type m_Type0; public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; } }
}

namespace UnityEngine.VR
{
	public enum VRNode { LeftEye, RightEye, CenterEye }

	public static class VRSettings
	{
		public static string loadedDeviceName => StandIn.VRDeviceName;
		public static float renderScale { get; set; } = 1f;
		public static int eyeTextureWidth => (int)(1024 * renderScale);
		public static int eyeTextureHeight => (int)(1024 * renderScale);
	}

	// Tracked poses: the head stays still at the origin.
	public static class InputTracking
	{
		public static Quaternion GetLocalRotation(VRNode node) => Quaternion.identity;
		public static Vector3 GetLocalPosition(VRNode node) => Vector3.zero;
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	// Listeners run in the order added; Invoke works on a snapshot so listeners may add others.
	public class UnityEvent
	{
		readonly List<UnityAction> calls = new List<UnityAction>();
		public void AddListener(UnityAction call) => calls.Add(call);
		public void Invoke() { foreach (var a in calls.ToArray()) a(); }
	}
	public class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) => calls.Add(call);
		public void Invoke(T0 arg0) { foreach (var a in calls.ToArray()) a(arg0); }
	}
}
