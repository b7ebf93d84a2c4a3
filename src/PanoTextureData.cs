using System;
using UnityEngine;

/// <summary>
/// The textures of one displayed pano, one per eye: either native textures the plugin made
/// (TexIds, wrapped as engine textures on first use) or engine textures (TexIds are their native
/// handles). content is the file shown with them.
/// </summary>
public class PanoTextureData
{
	public IntPtr[] TexIds;
	public bool IsCubemap;
	public PanoImageFile content;

	ImageSize[] sizes;
	Texture2D[] texs;
	Cubemap[] cubes;
	bool native;

	public PanoTextureData(IntPtr[] texIds, ImageSize[] size, bool cubemap){
		TexIds = texIds;
		sizes = size;
		IsCubemap = cubemap;
		native = true;
	}

	public PanoTextureData(Texture2D[] tex, ImageSize[] size){
		texs = tex;
		sizes = size;
		TexIds = Array.ConvertAll(tex, t => t.GetNativeTexturePtr());
	}

	public PanoTextureData(Cubemap[] cubemaps){
		cubes = cubemaps;
		IsCubemap = true;
		sizes = Array.ConvertAll(cubemaps, c => new ImageSize { Width = c.width, Height = c.width * 6 });
		TexIds = Array.ConvertAll(cubemaps, c => c.GetNativeTexturePtr());
	}

	/// <summary>
	/// The first eye's size; a cubemap's is its vertical strip, face width by six faces.
	/// </summary>
	public ImageSize Size {
		get { return sizes[0]; }
	}

	public Texture2D[] Texs {
		get {
			if (texs == null && !IsCubemap) {
				texs = new Texture2D[TexIds.Length];
				for (int i = 0; i < texs.Length; i++)
					texs[i] = Texture2D.CreateExternalTexture(sizes[i].Width, sizes[i].Height, TextureFormat.RGBA32, true, false, TexIds[i]);
			}
			return texs;
		}
	}

	public Cubemap[] cubemaps {
		get {
			if (cubes == null && IsCubemap) {
				cubes = new Cubemap[TexIds.Length];
				for (int i = 0; i < cubes.Length; i++)
					cubes[i] = Cubemap.CreateExternalTexture(sizes[i].Width, TextureFormat.RGBA32, true, TexIds[i]);
			}
			return cubes;
		}
	}

	/// <summary>
	/// Native textures are destroyed on the texture upload executor, where the plugin made them.
	/// </summary>
	public void DestoryTextures(){
		if (native && TexIds != null) {
			IntPtr[] ids = TexIds;
			AsyncTaskExecutor.TextureUploadExecutor().EnqueueTask(new BackgroundTask(t => {
				foreach (IntPtr id in ids)
					TordelinPluginBase.DestroyNativeTexture(id);
			}));
		}
		if (texs != null)
			foreach (Texture2D t in texs)
				UnityEngine.Object.Destroy(t);
		if (cubes != null)
			foreach (Cubemap c in cubes)
				UnityEngine.Object.Destroy(c);
		texs = null;
		cubes = null;
		TexIds = new IntPtr[0];
	}
}

/// <summary>
/// Two PanoTextureData slots: the loader fills the load side while the render side is shown, and
/// Swap exchanges them once an upload finished.
/// </summary>
public class DoubleBufferedTextureData
{
	PanoTextureData[] slots = new PanoTextureData[2];
	int load;

	public PanoTextureData GetLoadTextureData(){
		return slots[load];
	}

	public void SetLoadTextureData(PanoTextureData ptd){
		slots[load] = ptd;
	}

	public PanoTextureData GetRenderTextureData(){
		return slots[1 - load];
	}

	public void Swap(){
		load = 1 - load;
	}
}
