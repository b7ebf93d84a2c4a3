// The start's scene builder: creates the main scene's objects with the app's components, as the
// engine's scene load would, and fills the serialized references the scripts read.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Scene
{
	public const int PageCells = 6;

	// Sets the data folder, builds the scene and runs its Awake/OnEnable; Start runs on the first frame.
	public static void Build(string dataFolder)
	{
		StandIn.SetDataFolder(dataFolder);
		StandIn.Load(() =>
		{
			Obj("EventSystem", typeof(EventSystem));
			var rig = Obj("OVRCameraRig", typeof(OVRCameraRig));
			var vr = Obj("VRSDKManager", typeof(VRSDKManager), typeof(GearVRManager), typeof(AsyncTaskExecutor), typeof(TextureLoader), typeof(PlatformChecker));
			vr.GetComponent<VRSDKManager>().EventSystemObject = GameObject.Find("EventSystem");
			var sphere = Obj("PhotoSphere", typeof(PhotoShpereBase), typeof(PhotoSlide), typeof(PanoOrientation), typeof(PanoLog), typeof(PlaybackManager),
				typeof(VideoPlaybackManager), typeof(WalkAround), typeof(AlbumRoomManager), typeof(TourPlayer), typeof(VOIPController));
			var sc = Obj("PhotoSphere/Sphere", typeof(SphereController)).GetComponent<SphereController>();
			sc.leftEyeSphere = Obj("PhotoSphere/Sphere/Left", typeof(MeshFilter), typeof(MeshRenderer), typeof(Sphere)).GetComponent<Sphere>();
			sc.rightEyeSphere = Obj("PhotoSphere/Sphere/Right", typeof(MeshFilter), typeof(MeshRenderer), typeof(Sphere)).GetComponent<Sphere>();
			Obj("PhotoSphere/Cubemap", typeof(CubemapController), typeof(CubemapOverlay));
			Obj("PhotoSphere/Movie", typeof(MeshFilter), typeof(MeshRenderer), typeof(MoviePlayerSample));
			Obj("PhotoSphere/Music", typeof(AlbumAudio));
			Obj("PhotoSphere/Video", typeof(MeshFilter), typeof(MeshRenderer), typeof(RenderHeads.Media.AVProVideo.MediaPlayer), typeof(VideoScale));

			Obj("SceneCanvas", typeof(Canvas), typeof(CanvasGroup), typeof(Fader), typeof(SceneCanvas), typeof(GalaInputHandler), typeof(PlatformMenu), typeof(DebugTigger));
			var feedList = Obj("SceneCanvas/FeedList", typeof(FeedList)).GetComponent<FeedList>();
			feedList.ButtonPrefab = StandIn.Prefab("ListButton", go =>
			{
				Add(go, typeof(RectTransform), typeof(Image), typeof(ListButton));
				var text = new GameObject("Text");
				text.transform.SetParent(go.transform);
				go.GetComponent<ListButton>().text = text.AddComponent<Text>();
			});
			Obj("SceneCanvas/MainContent", typeof(MainContent));
			var page = Obj("SceneCanvas/MainContent/PageView", typeof(PageView)).GetComponent<PageView>();
			page.Cells = Enumerable.Range(0, PageCells).Select(i => Obj("SceneCanvas/MainContent/PageView/Cell" + i, typeof(CanvasGroup), typeof(PanoCell)).GetComponent<PanoCell>()).ToArray();
			Obj("SceneCanvas/MainContent/PageControl", typeof(PageControl));
			Obj("SceneCanvas/MainContent/PageControl/Prev", typeof(CanvasGroup), typeof(HoverSelectAbleItem));
			Obj("SceneCanvas/MainContent/PageControl/Next", typeof(CanvasGroup), typeof(HoverSelectAbleItem));
			var pc = GameObject.Find("SceneCanvas/MainContent/PageControl").GetComponent<PageControl>();
			pc.ToPrevItem = GameObject.Find("SceneCanvas/MainContent/PageControl/Prev").GetComponent<HoverSelectAbleItem>();
			pc.ToNextItem = GameObject.Find("SceneCanvas/MainContent/PageControl/Next").GetComponent<HoverSelectAbleItem>();
			Obj("SceneCanvas/Keyboard", typeof(KeyboardManager));

			Obj("SceneCanvas/MainContent/LoadingCursor", typeof(MeshRenderer), typeof(TickRotate), typeof(LoadingIndicator));
			// InfoCanvas toggles some elements through their parents, so they sit one or two levels down.
			var info = Obj("InfoCanvas", typeof(Canvas), typeof(CanvasGroup), typeof(Fader), typeof(CylinderGraphicRaycaster), typeof(InfoCanvas)).GetComponent<InfoCanvas>();
			info.PhotoIdx = Obj("InfoCanvas/InfoPanel/Idx/PhotoIdx", typeof(Text)).GetComponent<Text>();
			info.ViewCount = Obj("InfoCanvas/InfoPanel/Views/ViewCount", typeof(Text)).GetComponent<Text>();
			info.FavCount = Obj("InfoCanvas/InfoPanel/Fav/Row/FavCount", typeof(Text)).GetComponent<Text>();
			info.buttonLayout = Obj("InfoCanvas/Buttons", typeof(HorizontalLayoutGroup)).GetComponent<HorizontalLayoutGroup>();
			foreach (var b in new[] { "FavButton", "SlideButton", "BackButton", "PrevButton", "DebugButton" })
				typeof(InfoCanvas).GetField(b).SetValue(info, Obj("InfoCanvas/Buttons/" + b.Replace("Button", "") + "/" + b, typeof(Image), typeof(Button), typeof(LabeledStateButton)).GetComponent<LabeledStateButton>());
			Obj("Recommend", typeof(AlbumRecommend));
			for (int i = 0; i < 3; i++) Obj("Recommend/Cell" + i, typeof(CanvasGroup), typeof(PanoCell));
			Obj("BlackScreen", typeof(BlackScreenTips));
			Obj("Tips", typeof(TipUI), typeof(RemoveHeadsetTipUI), typeof(GuideController));
			Obj("Lua", typeof(Evmeria.Youtube.Support.LuaSearchProvider), typeof(Evmeria.Youtube.Support.LuaVideoParser));
			Obj("Controllers", typeof(ControllerManager));
			Obj("DebugUIManager", typeof(Canvas), typeof(DebugInfo));
			vr.GetComponent<VRSDKManager>().CameraObjects = GameObject.Find("Controllers");
			WireAll();
		});
	}

	// Creates (or finds) the object at a slash path and adds the given components.
	static GameObject Obj(string path, params Type[] types)
	{
		var go = GameObject.Find(path);
		if (go == null)
		{
			int cut = path.LastIndexOf('/');
			go = new GameObject(path.Substring(cut + 1));
			if (cut > 0) go.transform.SetParent(Obj(path.Substring(0, cut)).transform);
		}
		return Add(go, types);
	}

	static GameObject Add(GameObject go, params Type[] types)
	{
		foreach (var t in types) if (go.GetComponent(t) == null) go.AddComponent(t);
		return go;
	}

	// Engine and UI leaf types get their own child per field; the app's managers are shared.
	static bool Leaf(Type t) => t.Namespace != null && t.Namespace.StartsWith("UnityEngine") || typeof(Fader).IsAssignableFrom(t);

	// Fills every unset serialized reference: a GameObject field gets a child named after it; a
	// component field gets the scene's object of that type, or a new child with it when absent.
	static void WireAll()
	{
		for (bool more = true; more;)
		{
			more = false;
			foreach (var c in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
				foreach (var f in Serialized(c.GetType()))
				{
					if (f.GetValue(c) is UnityEngine.Object o && o) continue;
					object value = null;
					if (f.FieldType == typeof(GameObject))
						value = Obj(Path(c.gameObject) + "/" + f.Name);
					else if (typeof(Component).IsAssignableFrom(f.FieldType))
					{
						var type = f.FieldType == typeof(Graphic) ? typeof(Image) : f.FieldType;
						if (type.IsAbstract) continue;
						var shared = Leaf(type) ? null : UnityEngine.Object.FindObjectsOfType<Component>().FirstOrDefault(type.IsInstanceOfType);
						value = shared ?? Obj(Path(c.gameObject) + "/" + f.Name, typeof(Graphic).IsAssignableFrom(type) ? typeof(RectTransform) : type, type).GetComponent(type);
					}
					if (value == null) continue;
					f.SetValue(c, value);
					more = true;
				}
		}
	}

	static IEnumerable<FieldInfo> Serialized(Type t)
	{
		for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsNotSerialized && typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType))
					yield return f;
	}

	public static string Path(GameObject go) => go.transform.parent == null ? go.name : Path(go.transform.parent.gameObject) + "/" + go.name;
}
