/*
 * Chooses the yaw applied to the photo sphere each time a media is displayed. A PanoYaw set from
 * outside wins once and is combined with the main camera's yaw. Otherwise the rotation is
 * remembered per media within the current album. It is computed the first time as the camera yaw
 * plus an offset from the media's initYaw metadata. The record is cleared whenever the album
 * changes, and OnMediaChanged has to run before OnMediaDisplayed so that the offset belongs to the
 * right media.
 */
using UnityEngine;
using System.Collections.Generic;

using Evmeria.Tordelin.Models;

public class PanoOrientation : PanoComponent {


	#region image rotation configure
	/// <summary>
	/// Offset taken from the metadata, or 0 when there is none. For example, initYaw 30 gives 180 -
	/// 30 = 150.
	/// </summary>
	int rotationY=0;
	public float? PanoYaw{
		get;
		set;
	}
	/// <summary>
	/// Stores the yaw first computed for each media, so returning to a media in the same album
	/// keeps its earlier orientation.
	/// </summary>
	Dictionary<MediaDataEntry,float> rotationRecord = new Dictionary<MediaDataEntry, float>();

	#endregion

    public override void Awake()
    {
        base.Awake();
    }

    #region photo sphere event delegation
    public override void OnAlbumChanged(AlbumDataEntry album){
		base.OnAlbumChanged(album);
		rotationRecord.Clear();
	}

	public override void OnMediaChanged(MediaDataEntry media){
		base.OnMediaChanged(media);
		rotationY = 0;
		if(media!=null && media.ExtraMeta!=null){
			TordelinPlugin.LogDebug("initYaw:"+media.ExtraMeta.initYaw);
			rotationY = 180 - media.ExtraMeta.initYaw;
		}
	}

	public override void OnMediaDisplayed(MediaDataEntry media){
		base.OnMediaDisplayed(media);
		MediaFileEntry file = media.MediaFileForShpere ();
		PanoImageFile panophoto =  file.panoImage(media);
		float rotationY = GetNormalizeImageRotation(panophoto);
		TordelinPlugin.LogDebug("configure rotation to:"+rotationY);
		PhotoSphere.SetRotation(rotationY);
	}
	#endregion
	#region rotation record
	private float GetNormalizeImageRotation(PanoImageFile p){
		float rotToSet=0 ;
		// PanoYaw is consumed here: it is set back to null after a single use.
		if (PanoYaw != null) {
			//如果是通过界面跳入的，清空之前所有warp参数，改为配置指南针方向
			float pitch = 180 - (float)PanoYaw;
			TordelinPlugin.LogDebug("Pitch:"+pitch);
			PanoYaw = null;

			float cameraYRotation = Camera.main.transform.rotation.eulerAngles.y;
			rotToSet = pitch + cameraYRotation;
		}else{
			rotToSet = GetImageRotation(p);

		}
		// Each bound is corrected by a single step. For example, -90 becomes 270 and 400 becomes
		// 40; the result is then negated, so 270 is returned as -270.
		if (rotToSet < 0) {
			rotToSet += 360;
		}
		if (rotToSet >360){
			rotToSet -=360;
		}
		rotToSet = -rotToSet;
		return  rotToSet;
	}
	
	float GetImageRotation(PanoImageFile p){
		float rotation = 0;
		// Without an album or a media link, the rotation stays 0 and nothing is recorded.
		if (Album != null && p.media != null) {
			if (!rotationRecord.TryGetValue(p.media, out rotation)) {
				float cameraYRotation = Camera.main.transform.rotation.eulerAngles.y;

				TordelinPlugin.LogDebug("camera rotation: "+cameraYRotation);
				rotation = cameraYRotation + rotationY;
				rotationRecord.Add (p.media, rotation);
				TordelinPlugin.LogDebug("save rotation: " + rotation + " for pif:"+p);
			}
		}
		return rotation;
	}


	#endregion
}
