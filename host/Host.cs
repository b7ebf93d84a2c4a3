// The start: builds the main scene, runs the player loop and reads typed commands that stand in
// for the user's hands. Usage: Host [data folder]; commands on standard input (see README).
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Host
{
	public const float FrameTime = 1f / 30f;

	public static int Main(string[] args)
	{
		string data = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "tordelin");
		if (Environment.GetEnvironmentVariable("TORDELIN_HOSTS") == null)
			Console.WriteLine("stand-in server: " + ServerProcess.Start());
		StandIn.VRDeviceName = Environment.GetEnvironmentVariable("TORDELIN_DEVICE") ?? StandIn.VRDeviceName; // "Oculus", "daydream" or "cardboard"
		Scene.Build(data);
		if (Environment.GetEnvironmentVariable("TORDELIN_TESTDEMO") is string vid) new GameObject("TestDemo").AddComponent<TestDemo>().VideoId = vid; // the GUI test panel, parsing this video id
		Frames(10);
		Console.WriteLine("ready: tap <path> | button <name> | swipe <dir> | type <text> | gui <label> | wait <s> | show [path] | quit");
		string line;
		while (!StandIn.QuitRequested && (line = Console.ReadLine()) != null)
		{
			try { if (!Command(line.Trim())) break; }
			catch (Exception e) { Console.WriteLine("! " + e.Message); }
		}
		StandIn.Shutdown();
		Environment.Exit(0); // the engine ends the process, worker threads still waiting on a frame included
		return 0;
	}

	// One engine frame and the pumps that deliver outside callbacks on the main thread.
	public static void Frames(int n)
	{
		for (int i = 0; i < n && !StandIn.QuitRequested; i++)
		{
			BestHTTP.HTTPManager.OnUpdate();
			Oculus.Platform.Callback.RunCallbacks();
			AndroidJavaProxy.RunPending();
			StandIn.Frame(FrameTime);
			System.Threading.Thread.Sleep(2);
		}
	}

	public static bool Command(string line)
	{
		int sp = line.IndexOf(' ');
		string verb = sp < 0 ? line : line.Substring(0, sp), arg = sp < 0 ? "" : line.Substring(sp + 1).Trim();
		switch (verb)
		{
			case "": return true;
			case "quit": return false;
			case "tap":
				var go = GameObject.Find(arg) ?? ByText(arg) ?? throw new ArgumentException("no active object " + arg);
				if (!ExecuteEvents.Execute(go, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler))
					foreach (var h in go.GetComponents<ITouchpadTapHandler>()) h.OnTap();
				break;
			case "button":
				if (arg == "AppButton" || arg == "Recenter") { GvrController.Press(arg == "Recenter"); break; } // the Daydream controller
				if (Enum.TryParse(arg, true, out KeyCode key)) { Input.SetKey(key, true); Input.SetKey(key, false); break; } // the phone's back key: Escape
				var b = (OVRInput.Button)Enum.Parse(typeof(OVRInput.Button), arg, true);
				OVRInput.SetDown(b); Frames(1); OVRInput.SetUp(b);
				break;
			case "swipe":
				var ev = (OVRTouchpad.TouchEvent)Enum.Parse(typeof(OVRTouchpad.TouchEvent), arg, true);
				if (ev == OVRTouchpad.TouchEvent.Up || ev == OVRTouchpad.TouchEvent.Down)
				{
					// A vertical swipe is also the finger's stroke on the touchpad: down at the centre, moved, up.
					OVRInput.SetAxis(OVRInput.Axis2D.PrimaryTouchpad, Vector2.zero); OVRInput.SetDown(OVRInput.Touch.PrimaryTouchpad); Frames(1);
					OVRInput.SetAxis(OVRInput.Axis2D.PrimaryTouchpad, new Vector2(0, ev == OVRTouchpad.TouchEvent.Up ? 0.6f : -0.6f)); Frames(8);
					OVRInput.SetUp(OVRInput.Touch.PrimaryTouchpad); OVRInput.SetAxis(OVRInput.Axis2D.PrimaryTouchpad, Vector2.zero);
				}
				OVRTouchpad.Raise(ev);
				break;
			case "type":
				var kb = UnityEngine.Object.FindObjectOfType<KeyboardManager>();
				if (kb != null && kb.Keyboard.activeInHierarchy) kb.Enter(arg); else GUI.Typed = arg; // no keyboard up: the GUI text field
				break;
			case "gui":
				GUI.Pressed = arg; // the GUI button with this label (OnGUI, e.g. TestDemo's)
				break;
			case "wait":
				// Frames keep to the wall clock here: some code times itself with DateTime.Now.
				var clock = System.Diagnostics.Stopwatch.StartNew();
				for (int i = 1, n = (int)(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture) / FrameTime); i <= n; i++)
				{
					Frames(1);
					int ahead = (int)(i * FrameTime * 1000 - clock.ElapsedMilliseconds);
					if (ahead > 0) System.Threading.Thread.Sleep(ahead);
				}
				return true;
			case "show":
				Show(arg);
				return true;
			default:
				throw new ArgumentException("unknown command " + verb);
		}
		Frames(5);
		return true;
	}

	// "parent/Label": the active child of parent whose Text reads Label (clones share one name).
	static GameObject ByText(string path)
	{
		int cut = path.LastIndexOf('/');
		var p = cut > 0 ? GameObject.Find(path.Substring(0, cut)) : null;
		for (int i = 0; p != null && i < p.transform.childCount; i++)
		{
			var c = p.transform.GetChild(i).gameObject;
			if (c.activeInHierarchy && c.GetComponentInChildren<Text>()?.text == path.Substring(cut + 1)) return c;
		}
		return null;
	}

	// Prints the active objects under path with their Text values and displayed textures' sizes.
	public static void Show(string path)
	{
		var roots = path.Length > 0 ? new[] { GameObject.Find(path) ?? throw new ArgumentException("no active object " + path) }
			: UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).Select(t => t.gameObject).ToArray();
		foreach (var r in roots) Show(r, 0);
	}

	static void Show(GameObject go, int depth)
	{
		if (!go.activeInHierarchy) return;
		string s = new string(' ', depth * 2) + go.name;
		var text = go.GetComponent<Text>();
		if (text != null && !string.IsNullOrEmpty(text.text)) s += "  \"" + text.text + "\"";
		Texture tex = go.GetComponent<RawImage>()?.texture ?? go.GetComponent<Image>()?.overrideSprite?.texture ?? go.GetComponent<Renderer>()?.material?.mainTexture;
		if (tex != null) s += "  [" + tex.width + "x" + tex.height + "]";
		Console.WriteLine(s);
		for (int i = 0; i < go.transform.childCount; i++) Show(go.transform.GetChild(i).gameObject, depth + 1);
	}
}
