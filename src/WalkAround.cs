/*
 * Rebuilds portal markers for each displayed media entry and clears them when the album becomes
 * null. For each Pano_Hotspot tag link, BuildPortal instantiates the prefab under the sphere,
 * gives it the hotspot and positions it. It also wires the portal's click to jump to the
 * destination media and yaw. Every frame, Update sphere-casts from the pointer and publishes the
 * result in the static GazeNearAnyPortal.
 */
using UnityEngine;
using Evmeria.Tordelin.Models;
using Evmeria.Tordelin;
using System.Collections.Generic;

[RequireComponent(typeof(PhotoShpereBase))]
public class WalkAround : MonoBehaviour {
	
	public GameObject PortalPrefab;

	PhotoShpereBase _PhotoShpere;

	AlbumDataEntry _album;
	MediaDataEntry _media;

	List<GameObject> portalObjs;
	public List<Portal> portals;

	public static bool GazeNearAnyPortal;

	void Awake()
	{
		_PhotoShpere = GetComponent<PhotoShpereBase> ();
		_PhotoShpere.OnAlbumChanged += OnAlbumChanged;
		_PhotoShpere.OnMediaDisplayed += OnMediaDisplayed;
	
		portalObjs = new List<GameObject> ();
		portals = new List<Portal> ();

		if (PortalPrefab == null) {
			TordelinPlugin.LogWarn ("Missing portal prefab");
			this.enabled = false;
			return;
		}
	}

	// Use this for initialization
	void Start () {
	}

	void OnAlbumChanged(AlbumDataEntry album) {
		_album = album;
		if (null == _album) {
			CleanPortal ();
			return;
		}

	}

	void OnMediaDisplayed(MediaDataEntry obj) {
		_media = obj;
		CleanPortal ();
		BuildPortal ();
	}

	void CleanPortal()
	{
		foreach (var o in portalObjs) {
			// Destroy takes effect at frame end, but the lists are cleared at once so that
			// BuildPortal starts from empty lists.
			Destroy (o);
		}
		portals.Clear ();
		portalObjs.Clear ();
	}

	/// <summary>
	/// Uses the same pitch-based depth as Portal.CalcDistance: 50 divided by the cosine of (90 −
	/// |pitch|), capped at 900.
	/// </summary>
	float CalcDistance(PanoHotspot hotspot)
	{
		float depthMax = 0;
		float eyeHeight = 1.7f;
		depthMax = 1;
		float offsetY = 0;
		offsetY = 20;
		eyeHeight = 50;
		depthMax = 30;
		float depthMin = 900;
		float angleOfArrow = 90 - Mathf.Abs (hotspot.srcPitch);
		float cosValueOfArrow = Mathf.Cos (angleOfArrow * Mathf.Deg2Rad);
		float depth = 0;
		if (cosValueOfArrow > 0) {
			depth = eyeHeight / cosValueOfArrow;
		} else {
			depth = depthMin;
		}
		depth = Mathf.Min (depth, depthMin);
		return depth;
	}

	void BuildPortal() {
		if (null == _media || _media.TagLinks.Count == 0) {
			return;
		}
		foreach (var tagLink in _media.TagLinks) {
			if (tagLink.ObjectType != TagLinkObjectType.Pano_Hotspot) {
				continue;
			}
			var portalObj = GameObject.Instantiate (PortalPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			// The Portal component sits in a child, and it moves its parent, the instance root,
			// within the sphere's space.
			portalObj.transform.parent = _PhotoShpere.transform;
			portalObjs.Add (portalObj);
			var portal = portalObj.GetComponentInChildren<Portal> ();
			portal.hotspot = tagLink.Hotspot;
			portal.OnClick += PortalOnClick;
			portal.UpdatePosition ();
			portals.Add (portal);
			var mesh = portalObj.GetComponentInChildren<TextMesh> ();
			// The label starts blank; Portal fills it only when an edit mode changes.
			mesh.text = string.Empty;
		}
	}

	void PortalOnClick(Portal obj) {
		_PhotoShpere.JumpToMediaId (obj.hotspot.destPanoId, obj.hotspot.destYaw);
	}

	void Update() {

		// The flag is false when there is no album, no portals, or the gaze point is hidden.
		if (_album == null || portalObjs.Count == 0 || !ControllerManager.instance.ShowGazePoint) {
			GazeNearAnyPortal = false;
			return;
		}

		Transform cam = GvrPointerManager.Pointer.PointerTransform;
		var r = new Ray (cam.position, cam.forward);
		// A radius of 80 out to 1000 units counts a portal that is merely near the gaze ray, found
		// by the "Portal" tag.
		float sphereRadius = 80;
		float rayLength = 1000;
		RaycastHit[] hitObjs = Physics.SphereCastAll (r, sphereRadius, rayLength);
		bool needShow = false;
		foreach (var ho in hitObjs) {
			if (ho.collider.gameObject.CompareTag ("Portal")) {
				needShow = true;
				break;
			}
		}
		GazeNearAnyPortal = needShow;
	}

}
