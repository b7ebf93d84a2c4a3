/*
 * Draws one panorama texture on a MeshRenderer whose mesh Start replaces with a generated globe.
 * Awake takes the renderer's material and looks up two shaders. SetTexture uses the plain shader.
 * SetCcTexture switches to the other shader and passes the cropped area's top and height as ratios
 * of the full height, together with the average top and bottom edge colors. Enabling or disabling
 * the component toggles the renderer.
 */
using UnityEngine;


using Evmeria.Tordelin.Models;

public class Sphere : MonoBehaviour {


	protected MeshRenderer render;
	protected Material SphereMaterial;
	private Shader PanoShader;
	private Shader CcShader;
	void Awake(){
		render = GetComponent<MeshRenderer> ();
		// Reading render.material gives this renderer its own material instance, so changes here
		// don't affect other spheres.
		SphereMaterial = render.material;
		PanoShader =  Shader.Find("Unlit/SphereShader");
		CcShader = Shader.Find("Unlit/SphereCCShader");
		if (CcShader == null) {
			TordelinPlugin.LogError("cc shader not found");
		}
	}
	void Start () {
		MeshFilter meshFilter = GetComponent<MeshFilter>();
        meshFilter.mesh = GlobeMeshCreator.BuildGlobe(1, -1);
		SphereMaterial.EnableKeyword("_MainTex");
	}

	public void SetTexture(Texture2D tex){
		SphereMaterial.SetTexture ("_MainTex", tex);
		SphereMaterial.shader = PanoShader;
	}

	public void SetCcTexture(Texture2D tex,GPanoMeta meta,EdgeAvgInfo info){

		// A full width of 0 means there is no panorama metadata, so the plain shader and texture
		// are used instead.
		if (meta.GPano_FullPanoWidthPixels == 0) {
			SetTexture(tex);
			return; 
		}
		TordelinPlugin.LogDebug("change shader: " + CcShader);
		SphereMaterial.shader = CcShader;
		SphereMaterial.SetTexture("_MainTex",tex);
		// For example, top 1000, cropped height 2000 and full height 4000 give topY 0.25 and
		// heightRaito 0.5.
		float topY = (float)meta.GPano_CroppedAreaTopPixels / (float)meta.GPano_FullPanoHeightPixels;
		float heightRaito = (float)meta.GPano_CroppedAreaImageHeightPixels / (float)meta.GPano_FullPanoHeightPixels;
		SphereMaterial.EnableKeyword("_HeightRaito");
		SphereMaterial.EnableKeyword("_TopYRaito");
		Color TopColor = info.Top.Color();
		Color BottomColor = info.Bottom.Color();
		SphereMaterial.SetColor("_TopPolarAvg",TopColor);
		SphereMaterial.SetColor("_BottomPolarAvg",BottomColor);
		TordelinPlugin.LogDebug("set Height raito:" + heightRaito);
		SphereMaterial.SetFloat("_TopYRaito",topY);
		SphereMaterial.SetFloat("_HeightRaito",heightRaito);

	}

	public void OnDisable(){
		render.enabled = false;
	}
	public void OnEnable(){
		render.enabled = true;
	}


}
