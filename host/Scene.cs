// The start's scene builder: creates the main scene's objects with the app's components, as the
// engine's scene load would, and fills the serialized references the scripts read.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Builds the app's object hierarchy in code and fills the references its scripts read. Build hands
/// one builder delegate to StandIn.Load. Inside it, Obj creates or reuses objects by slash path,
/// and Add attaches only components that are missing, so naming a path again merges types instead
/// of duplicating objects. Most references are set by hand, or by reflection for non-public fields.
/// WireAll then fills every serialized UnityEngine.Object field that is still unset.
/// GameObject.Find and FindObjectsOfType see only active objects, so everything is built and wired
/// first, and only the last step deactivates the disc's sub-panels.
/// </summary>
public static class Scene
{
	public const int PageCells = 6;

	// Sets the data folder, builds the scene and runs its Awake/OnEnable; Start runs on the first frame.
	public static void Build(string dataFolder)
	{
		StandIn.SetDataFolder(dataFolder);
		StandIn.Load(() =>
		{
			// The EventSystem object is kept so the VR manager can be handed it a few lines down.
			var es = Obj("EventSystem", typeof(EventSystem));
			Obj("OVRCameraRig", typeof(OVRCameraRig));
			// Several managers share this one object; only VRSDKManager is fetched here, because
			// only it gets a reference set.
			var vr = Obj("VRSDKManager", typeof(VRSDKManager), typeof(GearVRManager), typeof(AsyncTaskExecutor), typeof(TextureLoader), typeof(PlatformChecker)).GetComponent<VRSDKManager>();
			vr.EventSystemObject = es;
			// PhotoSphere carries the main viewing managers. Its PhotoShpereBase, fetched later as
			// ps, receives most of the InfoCanvas button taps.
			var sphere = Obj("PhotoSphere", typeof(PhotoShpereBase), typeof(PhotoSlide), typeof(PanoOrientation), typeof(PanoLog), typeof(PlaybackManager),
				typeof(VideoPlaybackManager), typeof(WalkAround), typeof(AlbumRoomManager), typeof(TourPlayer), typeof(VOIPController));
			// A room member's avatar with its name label; a portal: tagged sphere-collider root holding the arrow and its label.
			sphere.GetComponent<AlbumRoomManager>().AvatarPrefab = StandIn.Prefab("Avatar", go => typeof(AvatarNameLabel).GetField("Label", BindingFlags.Instance | BindingFlags.NonPublic)
				.SetValue(Add(go, typeof(OvrAvatar), typeof(TextMesh), typeof(AvatarNameLabel)).GetComponent<AvatarNameLabel>(), go.GetComponent<TextMesh>()));
			sphere.GetComponent<WalkAround>().PortalPrefab = StandIn.Prefab("Portal", go =>
			{
				// Add returns the GameObject itself, so the tag goes on the prefab root, which
				// holds the SphereCollider.
				Add(go, typeof(SphereCollider)).tag = "Portal";
				// Creates two children under the portal root. Arrow gets a mesh and the Portal
				// script; Label gets only a TextMesh.
				foreach (var (name, types) in new[] { ("Arrow", new[] { typeof(MeshFilter), typeof(MeshRenderer), typeof(Portal) }), ("Label", new[] { typeof(TextMesh) }) })
					Add(new GameObject(name), types).transform.SetParent(go.transform);
			});
			// GameObject.Find resolves "PhotoSphere", which already exists, so Sphere is created
			// as its child rather than as a second PhotoSphere.
			var sc = Obj("PhotoSphere/Sphere", typeof(SphereController)).GetComponent<SphereController>();
			sc.leftEyeSphere = Obj("PhotoSphere/Sphere/Left", typeof(MeshFilter), typeof(MeshRenderer), typeof(Sphere)).GetComponent<Sphere>();
			sc.rightEyeSphere = Obj("PhotoSphere/Sphere/Right", typeof(MeshFilter), typeof(MeshRenderer), typeof(Sphere)).GetComponent<Sphere>();
			Obj("PhotoSphere/Cubemap", typeof(CubemapController), typeof(CubemapOverlay));
			// The album media's video screen: its material's texture is the surface MoviePlayerSample renders to; swipes up/down scale it.
			var movie = Obj("PhotoSphere/Movie", typeof(MeshFilter), typeof(MeshRenderer), typeof(MoviePlayerSample), typeof(VideoScale));
			// Gives the Movie object its own Standard-shader material over a 640×360 RGBA32
			// texture with no mipmaps.
			movie.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { mainTexture = new Texture2D(640, 360, TextureFormat.RGBA32, false) };
			// videoRender is non-public, so it is set by reflection, to the MeshRenderer on the
			// same Movie object.
			typeof(VideoScale).GetField("videoRender", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(movie.GetComponent<VideoScale>(), movie.GetComponent<MeshRenderer>());
			Obj("PhotoSphere/Music", typeof(AlbumAudio));
			Obj("PhotoSphere/Video", typeof(MeshFilter), typeof(MeshRenderer), typeof(RenderHeads.Media.AVProVideo.MediaPlayer));
			Obj("PhotoSphere/VideoInfo", typeof(VideoInfoManager)); // title and description beside a playing video

			// SceneCanvas carries its canvas, fading and input handling on one object. Later paths
			// under SceneCanvas/ hang off it.
			Obj("SceneCanvas", typeof(Canvas), typeof(CanvasGroup), typeof(Fader), typeof(SceneCanvas), typeof(GalaInputHandler), typeof(PlatformMenu), typeof(DebugTigger));
			var feedList = Obj("SceneCanvas/FeedList", typeof(FeedList)).GetComponent<FeedList>();
			// The list-button prefab has a root with RectTransform, Image and ListButton. Its
			// child "Text" holds the Text component that ListButton.text points to.
			feedList.ButtonPrefab = StandIn.Prefab("ListButton", go =>
			{
				Add(go, typeof(RectTransform), typeof(Image), typeof(ListButton));
				var text = new GameObject("Text");
				text.transform.SetParent(go.transform);
				go.GetComponent<ListButton>().text = text.AddComponent<Text>();
			});
			var mc = Obj("SceneCanvas/MainContent", typeof(MainContent)).GetComponent<MainContent>();
			var page = Obj("SceneCanvas/MainContent/PageView", typeof(PageView)).GetComponent<PageView>();
			// With PageCells = 6, Select runs i = 0..5 and creates Cell0..Cell5 under PageView.
			// The array order therefore matches the cell names.
			page.Cells = Enumerable.Range(0, PageCells).Select(i => Obj("SceneCanvas/MainContent/PageView/Cell" + i, typeof(CanvasGroup), typeof(PanoCell)).GetComponent<PanoCell>()).ToArray();
			var pc = Obj("SceneCanvas/MainContent/PageControl", typeof(PageControl)).GetComponent<PageControl>();
			// The Prev and Next hover items each get a CanvasGroup, which they can fade.
			pc.ToPrevItem = Obj("SceneCanvas/MainContent/PageControl/Prev", typeof(CanvasGroup), typeof(HoverSelectAbleItem)).GetComponent<HoverSelectAbleItem>();
			pc.ToNextItem = Obj("SceneCanvas/MainContent/PageControl/Next", typeof(CanvasGroup), typeof(HoverSelectAbleItem)).GetComponent<HoverSelectAbleItem>();
			// The page buttons call MainContent's handlers, as their onClick entries in the scene do.
			foreach (var (name, act) in new (string, UnityEngine.Events.UnityAction)[] { ("Prev", mc.ButtonPrevPage), ("Next", mc.ButtonNextPage), ("First", mc.ButtonFirstPage), ("Last", mc.ButtonLastPage), ("Refresh", mc.ButtonRefresh) })
				Obj("SceneCanvas/MainContent/PageControl/" + name + "/Button", typeof(Image), typeof(Button)).GetComponent<Button>().onClick.AddListener(act);
			// KeyboardManager gets no explicit references. WireAll fills its serialized fields
			// later.
			Obj("SceneCanvas/Keyboard", typeof(KeyboardManager));

			Obj("SceneCanvas/MainContent/LoadingCursor", typeof(MeshRenderer), typeof(TickRotate), typeof(LoadingIndicator));
			// InfoCanvas toggles some elements through their parents, so they sit one or two levels down.
			var info = Obj("InfoCanvas", typeof(Canvas), typeof(CanvasGroup), typeof(Fader), typeof(CylinderGraphicRaycaster), typeof(InfoCanvas)).GetComponent<InfoCanvas>();
			// These Text fields sit two or three levels below InfoPanel. Obj creates the
			// intermediate objects (Idx, Views, Fav/Row) with no components.
			info.PhotoIdx = Obj("InfoCanvas/InfoPanel/Idx/PhotoIdx", typeof(Text)).GetComponent<Text>();
			info.ViewCount = Obj("InfoCanvas/InfoPanel/Views/ViewCount", typeof(Text)).GetComponent<Text>();
			info.FavCount = Obj("InfoCanvas/InfoPanel/Fav/Row/FavCount", typeof(Text)).GetComponent<Text>();
			info.buttonLayout = Obj("InfoCanvas/Buttons", typeof(HorizontalLayoutGroup)).GetComponent<HorizontalLayoutGroup>();
			// Each name is both a public field of InfoCanvas and the button's path. For example,
			// "FavButton" becomes "InfoCanvas/Buttons/Fav/FavButton". GetField finds public fields
			// only, so a renamed or non-public field makes GetField return null, and SetValue then
			// throws.
			foreach (var b in new[] { "FavButton", "SlideButton", "BackButton", "PrevButton", "DebugButton" })
				typeof(InfoCanvas).GetField(b).SetValue(info, Obj("InfoCanvas/Buttons/" + b.Replace("Button", "") + "/" + b, typeof(Image), typeof(Button), typeof(LabeledStateButton)).GetComponent<LabeledStateButton>());
			Obj("InfoCanvas/BuyPanel", typeof(PremiumBuyPanel)); // shown for premium media; its button buys
			var ps = sphere.GetComponent<PhotoShpereBase>();
			// The buy button calls PhotoShpereBase's purchase handler directly, so the BuyPanel
			// script does not route the tap.
			Obj("InfoCanvas/BuyPanel/Buy", typeof(Image), typeof(Button)).GetComponent<Button>().onClick.AddListener(ps.TapSixMonthsIAP);
			Obj("InfoCanvas/LikePanel", typeof(CanvasGroup), typeof(EmojiLikePanel));
			var like = Obj("InfoCanvas/LikePanel/Like", typeof(Image), typeof(Button), typeof(Animator), typeof(EmojiItem)).GetComponent<Button>(); // one sticker: likes the album
			// The lambda captures like, so the handler receives the very button that was tapped.
			like.onClick.AddListener(() => ps.OnTapEmojiLikeButton(like));
			Obj("Recommend", typeof(AlbumRecommend));
			// The three recommendation cells get only components here. Any serialized fields they
			// have are left to WireAll.
			for (int i = 0; i < 3; i++) Obj("Recommend/Cell" + i, typeof(CanvasGroup), typeof(PanoCell));
			// BlackScreenTips gets its content fader as a child with its own Canvas.
			Obj("BlackScreen", typeof(BlackScreenTips)).GetComponent<BlackScreenTips>().ContentBgFader = Obj("BlackScreen/ContentBgFader", typeof(Canvas), typeof(Fader)).GetComponent<Fader>();
			Obj("FadeCanvas", typeof(Canvas), typeof(CanvasGroup), typeof(Fader)); // the screen fader (Fader.Instance)
			Obj("Tips", typeof(GuideController));
			Obj("Tips/RemoveHeadset", typeof(RemoveHeadsetTipUI)); // each tip shows and hides its own object
			Obj("Tips/EventTip", typeof(TipUI));
			Obj("Lua", typeof(Evmeria.Youtube.Support.LuaSearchProvider), typeof(Evmeria.Youtube.Support.LuaVideoParser));
			// The Controllers object is created here and handed to the VR manager as its camera
			// objects.
			vr.CameraObjects = Obj("Controllers", typeof(ControllerManager));
			Obj("DebugUIManager", typeof(Canvas), typeof(DebugInfo));
			// Debug menus: the DEBUG feed's settings panel (its inspector-wired toggles and reset button), InfoCanvas's
			// background and resolution buttons, and the disc menu. The disc's sub-panels come before its main list, so
			// the press that opens one is not read again by the opened panel in the same frame.
			var dp = Obj("SceneCanvas/MainContent/SettingsObj", typeof(DebugPanel)).GetComponent<DebugPanel>();
			// Every public Toggle field of DebugPanel gets a child object named after the field.
			// The R8k/R6k/R4k listeners below assume these fields were filled by this loop.
			foreach (var f in typeof(DebugPanel).GetFields().Where(f => f.FieldType == typeof(Toggle)))
				f.SetValue(dp, Obj("SceneCanvas/MainContent/SettingsObj/" + f.Name, typeof(Toggle)).GetComponent<Toggle>());
			// Each resolution toggle calls its own handler with the new on/off value.
			dp.R8kToggle.onValueChanged.AddListener(dp.OnResolution8kChanged);
			dp.R6kToggle.onValueChanged.AddListener(dp.OnResolution6kChanged);
			dp.R4kToggle.onValueChanged.AddListener(dp.OnResolution4kChanged);
			// The reset button calls DebugPanel's local reset.
			Obj("SceneCanvas/MainContent/SettingsObj/ResetButton", typeof(Image), typeof(Button)).GetComponent<Button>().onClick.AddListener(dp.ResetWithoutServer);
			// The background Image is added to InfoCanvas's root but starts disabled, so it exists
			// but draws nothing until something enables it.
			Add(info.gameObject, typeof(Image)).GetComponent<Image>().enabled = false;
			info.DebugButton.GetComponent<Button>().onClick.AddListener(() => info.DebugButtonTap(info.DebugButton));
			info.FavButton.GetComponent<Button>().onClick.AddListener(() => ps.LikeButtonTapped(info.FavButton.GetComponent<Button>()));
			info.SlideButton.GetComponent<Button>().onClick.AddListener(() => ps.SlideButtonTapped(info.SlideButton));
			info.BackButton.GetComponent<Button>().onClick.AddListener(ps.OnBackButtonTap);
			info.PrevButton.GetComponent<Button>().onClick.AddListener(ps.OnPrevPanoButtonTap);
			// The resolution panel sits under the Debug button's parent object, so it shares that
			// button's branch of the hierarchy.
			var rp = Obj("InfoCanvas/Buttons/Debug/Resolution", typeof(ResolutionDebugPanel)).GetComponent<ResolutionDebugPanel>();
			foreach (var m in new[] { "showHideCubemap", "Load8kCubemap", "Load6kCubemap", "Load4kCubemap", "showHideSphere", "Load8kSphere", "Load6kSphere", "Load4kSphere" })
			{
				// Each name gives the button's path under the Resolution panel.
				var bt = Obj("InfoCanvas/Buttons/Debug/Resolution/" + m, typeof(Image), typeof(Button));
				// CreateDelegate binds rp's method of the same name as a parameterless
				// UnityAction. It throws if rp has no matching method, so each name must be a
				// method of ResolutionDebugPanel.
				bt.GetComponent<Button>().onClick.AddListener((UnityEngine.Events.UnityAction)Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), rp, m));
				// The field name is derived from the method name. For example, "Load8kCubemap"
				// gives Substring(6) = "Cubemap", and Substring(4,2) = "8k", upper-cased to "8K",
				// so the field is "Cubemap8KButton". When no such public field exists, ?. skips
				// the assignment.
				typeof(ResolutionDebugPanel).GetField(m.Substring(6) + m.Substring(4, 2).ToUpper() + "Button")?.SetValue(rp, bt);
			}
			// d is the path prefix for the disc's scroll area. TrimEnd removes the trailing slash
			// to name the scroll object itself.
			const string d = "DebugRoot/DebugDisc/Scroll/";
			var disc = Obj("DebugRoot/DebugDisc", typeof(Canvas), typeof(DebugDisc)).GetComponent<DebugDisc>();
			// DiscCanvas is the Canvas added to the disc object on the line above.
			disc.DiscCanvas = disc.GetComponent<Canvas>();
			disc.mScroll = Obj(d.TrimEnd('/'), typeof(RectTransform), typeof(ScrollRect), typeof(ScrollViewContentNavigator)).GetComponent<ScrollRect>();
			var portal = Obj(d + "Portal", typeof(RectTransform), typeof(PortalDebugPanel)).GetComponent<PortalDebugPanel>();
			// Cells creates Cell0..Cell4, labelled in the order Depth, Scale, Yaw, Pitch, Upload.
			portal.Cells = Cells(d + "Portal", "Depth", "Scale", "Yaw", "Pitch", "Upload");
			// The first four cells (Depth, Scale, Yaw, Pitch) also get a slider cell. Its type is
			// set by casting the index: 0 through 3 map onto EditingType in declaration order.
			// Upload, Cell4, gets no slider.
			for (int i = 0; i < 4; i++) Add(portal.Cells[i].gameObject, typeof(PortalSliderAdjustCell)).GetComponent<PortalSliderAdjustCell>().type = (PortalAdjustCell.EditingType)i;
			var tour = Obj(d + "Tour", typeof(RectTransform), typeof(TourDebugPanel)).GetComponent<TourDebugPanel>();
			tour.Cells = Cells(d + "Tour", "Record", "Play");
			// The Tour list's cells are Record (Cell0) and Play (Cell1).
			tour.recordCell = tour.Cells[0]; tour.playCell = tour.Cells[1];
			var res = Obj(d + "Res", typeof(RectTransform), typeof(ResDebugPanel)).GetComponent<ResDebugPanel>();
			var rc = Cells(d + "Res", "Cubemap", "Cubemap 8K", "Cubemap 6K", "Cubemap 4K", "Sphere", "Sphere 8K", "Sphere 6K", "Sphere 4K");
			// Indices follow the label list. 0 is Cubemap and 1–3 are its 8K/6K/4K cells; 4 is
			// Sphere and 5–7 are its 8K/6K/4K cells. GetRange(1, 3) and GetRange(5, 3) take those
			// runs.
			res.CubemapCell = rc[0]; res.CubemapResCells = rc.GetRange(1, 3); res.SphereCell = rc[4]; res.SphereResCells = rc.GetRange(5, 3);
			var other = Obj(d + "Other", typeof(RectTransform), typeof(OtherDebugPanel)).GetComponent<OtherDebugPanel>();
			other.Cells = Cells(d + "Other", "Gear Store", "Rift Store");
			var main = Obj(d + "Main", typeof(RectTransform), typeof(DiscMainPanel)).GetComponent<DiscMainPanel>();
			// Main's cells are Portal, Tour, Res, Attach and Other, in that order. Only Portal,
			// Tour, Res and Other get a content panel on the next line.
			main.Cells = Cells(d + "Main", "Portal", "Tour", "Res", "Attach", "Other");
			(main.PortalContent, main.TourContent, main.ResContent, main.OtherContent) = (portal.gameObject, tour.gameObject, res.gameObject, other.gameObject);
			// DebugRoot is the disc's parent, the "DebugRoot" object created along the disc's
			// path.
			main.DebugRoot = disc.transform.parent;
			// The main list, not a sub-panel, is what the scroll view shows first.
			disc.mScroll.content = main.transform as RectTransform;
			// Runs after all explicit wiring, because WireAll skips fields that are already set.
			// The references assigned above therefore stay as they are.
			WireAll();
			var mps = movie.GetComponent<MoviePlayerSample>(); // the video's play button toggles it
			// playButton is not assigned here, so this line relies on WireAll having filled it.
			// The button then gets an Image and a Button that toggles playback.
			Add(mps.playButton.gameObject, typeof(Image), typeof(Button)).GetComponent<Button>().onClick.AddListener(mps.PlayOrPause);
			// Deactivation comes last. After this, GameObject.Find and FindObjectsOfType no longer
			// see these panels, so any earlier Obj call on their paths would have created
			// duplicates. The main list stays active.
			foreach (var p in new[] { "Portal", "Tour", "Res", "Other" }) GameObject.Find(d + p).SetActive(false);
		});
	}

	// A disc menu list's cells with their labels.
	static List<DiscCell> Cells(string path, params string[] labels) => labels.Select((l, i) =>
	{
		// Cells are named by position: the i-th label goes on path + "/Cell" + i.
		var c = Obj(path + "/Cell" + i, typeof(RectTransform), typeof(Image), typeof(DiscCell)).GetComponent<DiscCell>();
		(c.MainText = Obj(path + "/Cell" + i + "/MainText", typeof(RectTransform), typeof(Text)).GetComponent<Text>()).text = l;
		return c;
	}).ToList();

	// Creates (or finds) the object at a slash path and adds the given components.
	static GameObject Obj(string path, params Type[] types)
	{
		// GameObject.Find sees only active objects. A path under an inactive object is therefore
		// not found, and a new object is created.
		var go = GameObject.Find(path);
		if (go == null)
		{
			// For "PhotoSphere/Sphere/Left", cut is 18, so the new object is named "Left" and its
			// parent path "PhotoSphere/Sphere" is resolved recursively with no added components. A
			// path with no slash gives cut = -1; the whole string becomes the name, and the object
			// stays at the root.
			int cut = path.LastIndexOf('/');
			go = new GameObject(path.Substring(cut + 1));
			if (cut > 0) go.transform.SetParent(Obj(path.Substring(0, cut)).transform);
		}
		return Add(go, types);
	}

	static GameObject Add(GameObject go, params Type[] types)
	{
		// Existing components are kept, so the same type can appear in several calls, or twice in
		// one call, without duplicating.
		foreach (var t in types) if (go.GetComponent(t) == null) go.AddComponent(t);
		return go;
	}

	// Engine and UI leaf types get their own child per field; the app's managers are shared.
	static bool Leaf(Type t) => t.Namespace != null && t.Namespace.StartsWith("UnityEngine") || typeof(Fader).IsAssignableFrom(t);

	// Fills every unset serialized reference: a GameObject field gets a child named after it; a
	// component field gets the scene's object of that type, or a new child with it when absent.
	static void WireAll()
	{
		// Repeats full passes until one sets nothing. Objects created in one pass bring new
		// MonoBehaviours with unset fields, and those are handled in the next pass.
		for (bool more = true; more;)
		{
			more = false;
			// The list is a snapshot of active behaviours taken at the start of each pass.
			// Inactive objects are never wired.
			foreach (var c in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
				foreach (var f in Serialized(c.GetType()))
				{
					// Unity's bool conversion also treats a destroyed object as unset. Any live
					// reference, including one set explicitly, is left alone.
					if (f.GetValue(c) is UnityEngine.Object o && o) continue;
					object value = null;
					if (f.FieldType == typeof(GameObject))
						value = Obj(Path(c.gameObject) + "/" + f.Name);
					else if (typeof(Component).IsAssignableFrom(f.FieldType))
					{
						// A Graphic field gets an Image, because Graphic itself cannot be added as
						// a component.
						var type = f.FieldType == typeof(Graphic) ? typeof(Image) : f.FieldType;
						// Any other abstract component type is left null.
						if (type.IsAbstract) continue;
						// IsInstanceOfType also matches subclasses, so a field can be filled with
						// a derived manager found anywhere in the scene.
						var shared = Leaf(type) ? null : UnityEngine.Object.FindObjectsOfType<Component>().FirstOrDefault(type.IsInstanceOfType);
						// Graphic types get a RectTransform added first; otherwise the type is
						// simply passed twice and Add ignores the repeat. The child is named after
						// the field, under the owner's path.
						value = shared ?? Obj(Path(c.gameObject) + "/" + f.Name, typeof(Graphic).IsAssignableFrom(type) ? typeof(RectTransform) : type, type).GetComponent(type);
					}
					// Fields of other UnityEngine.Object types, such as assets, get no value and
					// stay unset.
					if (value == null) continue;
					f.SetValue(c, value);
					// Any assignment forces another pass, because new objects may have been
					// created.
					more = true;
				}
		}
	}

	static IEnumerable<FieldInfo> Serialized(Type t)
	{
		// Walks from the concrete type up to, but not including, MonoBehaviour. DeclaredOnly at
		// each level picks up private fields of base classes without listing any field twice. A
		// field is kept if it is public or marked [SerializeField], is not readonly or
		// [NonSerialized], and holds a UnityEngine.Object.
		for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsNotSerialized && typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType))
					yield return f;
	}

	/// <summary>
	/// Builds the slash path from the root down. For example, Left under Sphere under PhotoSphere
	/// gives "PhotoSphere/Sphere/Left", which is the form Obj and GameObject.Find accept.
	/// </summary>
	public static string Path(GameObject go) => go.transform.parent == null ? go.name : Path(go.transform.parent.gameObject) + "/" + go.name;
}
