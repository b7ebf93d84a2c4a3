// Stand-in for the Unity engine's rendering parts (textures, materials, shaders, meshes, renderers, cameras, GL, sprites, text meshes, animators, audio components, physics casts): keeps the state the code reads back, draws nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }
	public enum CubemapFace { Unknown = -1, PositiveX, NegativeX, PositiveY, NegativeY, PositiveZ, NegativeZ }
	public enum StereoTargetEyeMask { None, Left, Right, Both }

	public class Texture : Object
	{
		static long nextNative = 0x40000000;
		internal IntPtr native;
		public int width { get; protected set; }
		public int height { get; protected set; }
		// textures made here get their own handle; external ones keep the handle they were given
		public IntPtr GetNativeTexturePtr() { if (native == IntPtr.Zero) native = new IntPtr(System.Threading.Interlocked.Increment(ref nextNative)); return native; }
	}

	public sealed class Texture2D : Texture
	{
		/// <summary>
		/// format and mipChain are ignored in this stub, and no pixel memory is allocated; Unity
		/// creates the texture in the given format.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; }
		public static Texture2D CreateExternalTexture(int width, int height, TextureFormat format, bool mipChain, bool linear, IntPtr nativeTex) =>
			new Texture2D(width, height, format, mipChain) { native = nativeTex };

		/// <summary>
		/// The pixels are only length-checked and never stored, unlike Unity, which writes them
		/// into the texture.
		/// </summary>
		public void SetPixels32(Color32[] colors, int miplevel = 0) => Check(colors.Length);
		/// <summary>
		/// Only the size is checked, as if every format took four bytes a pixel, and the data is
		/// not copied, unlike Unity, which loads it into the texture.
		/// </summary>
		public void LoadRawTextureData(IntPtr data, int size) => Check(size / 4);
		void Check(int count) { if (count < width * height) throw new UnityException("Texture data is too small for " + width + "x" + height); }
		/// <summary>
		/// Does nothing in this stub; Unity uploads the changed pixels to the GPU here.
		/// </summary>
		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
	}

	public sealed class Cubemap : Texture
	{
		public Cubemap(int width, TextureFormat format, bool mipChain) { this.width = height = width; }
		public static Cubemap CreateExternalTexture(int width, TextureFormat format, bool mipmap, IntPtr nativeTex) => new Cubemap(width, format, mipmap) { native = nativeTex };
		/// <summary>
		/// The pixels are discarded here, unlike Unity, which writes them into the given face.
		/// </summary>
		public void SetPixels(Color[] colors, CubemapFace face, int miplevel = 0) { }
		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
	}

	public class UnityException : Exception { public UnityException(string message) : base(message) { } }

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> all = new Dictionary<string, Shader>();
		// every shader name is known to the stand-in
		public static Shader Find(string name) { lock (all) return all.TryGetValue(name, out var s) ? s : all[name] = new Shader { name = name }; }
	}

	public class Material : Object
	{
		Dictionary<string, object> props = new Dictionary<string, object>();
		public Shader shader { get; set; }
		public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
		public Material(Material source) { shader = source.shader; name = source.name; props = new Dictionary<string, object>(source.props); }
		public Texture mainTexture { get => props.TryGetValue("_MainTex", out var v) ? v as Texture : null; set => SetTexture("_MainTex", value); }
		public void SetTexture(string n, Texture t) => props[n] = t;
		public void SetColor(string n, Color c) => props[n] = c;
		public void SetFloat(string n, float f) => props[n] = f;
		public void EnableKeyword(string k) { }
	}

	public sealed class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public int[] triangles { get; set; } = new int[0];
	}

	public sealed class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
	}

	public class Renderer : Component
	{
		Material shared;
		bool instanced;
		public bool enabled { get; set; } = true;
		public Material sharedMaterial { get => shared; set { shared = value; instanced = false; } }
		// first access gives this renderer its own copy, as in Unity
		public Material material
		{
			get
			{
				if (!instanced) { shared = shared == null ? new Material(Shader.Find("Standard")) : new Material(shared) { name = shared.name + " (Instance)" }; instanced = true; }
				return shared;
			}
			set => sharedMaterial = value;
		}
	}
	public class MeshRenderer : Renderer { }

	public sealed class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public int cullingMask = -1;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		public StereoTargetEyeMask stereoTargetEye = StereoTargetEyeMask.Both;
		public static Camera main => Loop.SceneComponents(typeof(Camera)).Cast<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera");
		public float aspect => (float)Screen.width / Screen.height;

		// perspective projection from the camera's pose; z is the depth along its forward axis
		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			var l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector3(0.5f + 0.5f * l.x / (l.z * t * aspect), 0.5f + 0.5f * l.y / (l.z * t), l.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 p) { var v = WorldToViewportPoint(p); return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z); }
		public Vector3 ScreenToWorldPoint(Vector3 s)
		{
			var v = new Vector3(s.x / Screen.width, s.y / Screen.height, s.z);
			float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			var l = new Vector3((v.x - 0.5f) * 2f * v.z * t * aspect, (v.y - 0.5f) * 2f * v.z * t, v.z);
			return transform.position + transform.rotation * l;
		}
	}

	public static class GL
	{
		// calls the plugin's render callback, a native void(int) function pointer, right away (there is no render thread)
		public static unsafe void IssuePluginEvent(IntPtr callback, int eventID)
		{
			if (callback != IntPtr.Zero) ((delegate* unmanaged[Cdecl]<int, void>)callback)(eventID);
		}
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		/// <summary>
		/// rect and pivot are ignored in this stub; Unity uses them to cut the sprite from the
		/// texture and to place its origin.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, name = texture?.name ?? "" };
	}

	public sealed class TextMesh : Component
	{
		public string text = "";
	}

	public sealed class Animator : Behaviour
	{
		/// <summary>
		/// Play and SetFloat do nothing here, unlike Unity's Animator, which changes its state and
		/// parameters.
		/// </summary>
		public void Play(string stateName) { }
		public void SetFloat(string n, float v) { }
	}

	public sealed class AudioListener : Behaviour { }
	public sealed class AudioSource : Behaviour { public bool spatialize; }

	public static class RenderSettings { public static Material skybox { get; set; } }
	public static class DynamicGI { public static void UpdateEnvironment() { } }

	public class Display
	{
		public static Display main { get; } = new Display();
		public int renderingWidth => Screen.width;
		public int renderingHeight => Screen.height;
	}

	public struct LayerMask
	{
		static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
		// the built-in layers; the project's own layer names are not known here, so they give -1
		public static int NameToLayer(string layerName) => Array.IndexOf(builtIn, layerName);
	}

	// Colliders are spheres around the object's position: center and radius 0.5 scaled by the largest axis.
	public class Collider : Component { internal float WorldRadius { get { var s = transform.lossyScale; return 0.5f * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } } }
	public sealed class SphereCollider : Collider { }

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
	}

	public static class Physics
	{
		public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = float.PositiveInfinity)
		{
			var hits = new List<RaycastHit>();
			foreach (Collider c in Loop.SceneComponents(typeof(Collider)))
			{
				var p = c.transform.position;
				float t = Math.Clamp(Vector3.Dot(p - ray.origin, ray.direction), 0f, maxDistance);
				var q = ray.GetPoint(t);
				if ((p - q).magnitude <= radius + c.WorldRadius) hits.Add(new RaycastHit { collider = c });
			}
			return hits.ToArray();
		}
	}
}
