/*
 * Decodes a PanoImageFile and fills the load-side textures of a DoubleBufferedTextureData, then
 * raises OnTextureLoaded. Once decoding finishes, the loader takes the cubemap path or the sphere
 * path. Each path reuses the current PanoTextureData when its kind, size and eye count still
 * match. Otherwise it destroys that data and creates new textures, either in an upload executor
 * task or directly. Pixels reach the textures either through a native upload task or by converting
 * raw pointers to colors in the background and applying them in the task's post-execute callback.
 * Several callbacks compare content with their own file, so results from a superseded LoadFile
 * call are dropped.
 */
using System;
using System.IO;

using UnityEngine;

using Evmeria.Tordelin.Models;

public class PanoLoader {

	public delegate void TextureLoadedCallback(PanoLoader loader,PanoImageFile c);

	public event TextureLoadedCallback OnTextureLoaded;

	/// <summary>
	/// The loader only reads and replaces the load-side entry of this buffer.
	/// </summary>
	private DoubleBufferedTextureData TexData;

	/// <summary>
	/// A later LoadFile call overwrites this field, and that is how older callbacks detect that
	/// they are out of date.
	/// </summary>
	public PanoImageFile content;

	/// <summary>
	/// Set by LoadFile and cleared only in OnLoadFinished.
	/// </summary>
	public bool Loading;

	public PanoLoader(DoubleBufferedTextureData td) {
		TexData = td;
	}


	public void LoadFile(PanoImageFile pif){
		content = pif;
		Loading = true;

		pif.Decode (
			delegate(PanoImageFile obj){
				// Decoding finished for a file that a newer LoadFile call has already replaced, so
				// this result is ignored.
				if (content != pif) {
					return;
				}
				if(pif.isCubemap){
					LoadCubemapFile ();
				}else{
					LoadShpereFile();
				}
			}
		);
	}

	/// <summary>
	/// Converts raw per-eye pixel pointers to managed color arrays. DoInBackground fills either
	/// CubemapData or SphereData with one entry per pointer. OnPostExecute then hands the task to
	/// the callback.
	/// </summary>
	private class PtrToColorTask:AsyncTask{

		public Color[][][] CubemapData ;
		public Color32[][] SphereData;
		public Action<PtrToColorTask> Delegate;
		private IntPtr[] m_rgba;
		private bool m_isCubemap;
		private int m_width;
		private int m_height;

		public PtrToColorTask(IntPtr[] rgba, int width, int height, bool cubemap, Action<PtrToColorTask> callback){
			m_rgba = rgba;
			m_isCubemap = cubemap;
			m_width = width;
			m_height = height;
			Delegate = callback;
		}

		public override void DoInBackground ()
		{
			if (m_isCubemap) {
				CubemapData = new Color[m_rgba.Length][][];
				for (int i=0;i<m_rgba.Length;i++){
					// Each eye's pointer yields a Color[][] that is sized by the width alone.
					CubemapData[i] = m_rgba[i].ToCubemapPixelsByFaces(m_width);
				}
			}else{
				SphereData = new Color32[m_rgba.Length][];
				for(int i=0;i<m_rgba.Length;i++){
					SphereData[i] = m_rgba[i].ToPixels32(m_width,m_height);
				}
			}
		}

		public override void OnPostExecute ()
		{
			if (Delegate!=null){
				Delegate(this);
			}
		}
	}

	#region Cubemap source

	/// <summary>
	/// Shared completion step: clears Loading, frees the file's decoded data once the textures have
	/// been filled, and notifies subscribers.
	/// </summary>
	void OnLoadFinished (PanoImageFile p)
	{
		Loading = false;
		p.freeData ();
		OnTextureLoaded (this, p);
	}
	void LoadCubemapFile(){
		PanoImageFile p = content;

		PanoTextureData td = TexData.GetLoadTextureData();
		int imageWidth = p.EyeSize[0].Width;

		// Recreation is needed when there is no data, the data is not a cubemap, the first eye's
		// width differs, or the eye count changed. For example, going from 1 to 2 eye datas forces
		// new textures.
		bool TextureNeedRecreate = (td == null || !td.IsCubemap) || imageWidth != td.Size.Width || td.TexIds.Length!=p.EyeDatas.Length ;

		if(TextureNeedRecreate){
			if(td!=null){
				// Old textures are destroyed before replacements are created, as for spheres.
				td.DestoryTextures();
			}
			// The native path creates and fills the cubemaps from the eye data in a single task,
			// so it returns before the upload step below.
			if(VRSDKManager.SupportNativeCubemap){
				CubemapTextureCreateTask createTask = new CubemapTextureCreateTask(
					p.EyeDatas,
					imageWidth,
					delegate(CubemapTextureCreateTask obj) {
						TexData.SetLoadTextureData(
							new PanoTextureData(obj.TexIds,p.EyeSize,true)
						);
						OnLoadFinished(p);
					}
				);
				AsyncTaskExecutor.TextureUploadExecutor().EnqueueTask(createTask);
				return;
			}else{
				// The fallback creates empty RGBA32 cubemaps with mipmaps, sized by the first
				// eye's width, and then falls through to the upload step.
				Cubemap[] cubemaps = new Cubemap[p.EyeDatas.Length];
				for(int i=0;i<p.EyeDatas.Length;i++){
					Cubemap cubemap = new Cubemap(p.EyeSize[0].Width,TextureFormat.RGBA32,true);
					bool threadedUpload = VRSDKManager.UseThreadedTextureUpload;
					cubemap.Apply(false,threadedUpload);
					cubemaps[i] = cubemap;
				}
				td = new PanoTextureData(cubemaps);
				TexData.SetLoadTextureData(td);
			}
		}

		if(VRSDKManager.UseThreadedTextureUpload){
			//多线程更新
			IntPtr[] nativePtrs =  td.TexIds;
			// Uploads each eye's data straight into the native handles of td, whether td was
			// reused or just created.
			CubemapTextureUploadTask uploadTask = new CubemapTextureUploadTask(
				nativePtrs,
				p.Path,
				p.EyeDatas,
				imageWidth,
				delegate(CubemapTextureUploadTask obj) {
					OnLoadFinished(p);
				}
			);
			AsyncTaskExecutor.TextureUploadExecutor().EnqueueTask(uploadTask);
		}else{
			//主线程更新
			Cubemap[] cubemaps = td.cubemaps;
			// The width is passed as both width and height. The callback writes each eye with
			// SetVStripImage and rebuilds mipmaps with Apply(true,false), which keeps the texture
			// readable.
			PtrToColorTask colorTask = new PtrToColorTask(p.EyeDatas,imageWidth,imageWidth,true,
				delegate(PtrToColorTask t) {
					// A newer file replaced this one meanwhile and owns the textures now.
					if (content != p) {
						return;
					}
					for(int i=0;i<td.cubemaps.Length;i++){
						cubemaps[i].SetVStripImage(t.CubemapData[i],imageWidth);
						cubemaps[i].Apply(true,false);
					}
					OnLoadFinished (p);
				}
			);
			AsyncTaskExecutor.ConcurrentExecutor().EnqueueTask(colorTask);
		}
	}

	#endregion

	#region normal pano source
	protected void LoadShpereFile(){

		PanoTextureData ptd = TexData.GetLoadTextureData();
		PanoImageFile p = content;
		// Recreation is needed when there is no data, the data holds cubemaps, the eye count
		// differs, or the size differs from the first eye's size.
		if(ptd == null || ptd.IsCubemap  ||  ptd.TexIds.Length!=p.EyeDatas.Length ||!ptd.Size.Equals(p.EyeSize[0]) ){
			if(ptd!=null){
				ptd.DestoryTextures();
			}
			TordelinPlugin.LogDebug("will recreate texture to size:" + p.EyeSize[0]);

			if (VRSDKManager.UseThreadedTextureUpload) {
				//多线程创建纹理
				TextureCreateTask createTask = new TextureCreateTask(
					p.EyeDatas.Length,
					p.EyeSize,
					delegate(TextureCreateTask t) {
						// The upload that follows reads the entry from TexData again, so setting
						// it here, before UpdateTextureThreaded runs, is required.
						ptd = new PanoTextureData(t.TexIds,t.Size,false);
						TexData.SetLoadTextureData(ptd);
						UpdateTextureThreaded(p);
					}
				);
				AsyncTaskExecutor.TextureUploadExecutor().EnqueueTask(createTask);
			} else {
				//主线程创建纹理
				Texture2D[] tex = new Texture2D[p.EyeDatas.Length];
				ImageSize[] eyeSize = p.EyeSize;
				// Each eye gets its own RGBA32 texture with mipmaps at that eye's size.
				for(int i=0;i<p.EyeDatas.Length;i++){
					TordelinPlugin.LogDebug("will create texture with size "+eyeSize[i]);
					tex[i] = new Texture2D(eyeSize[i].Width,eyeSize[i].Height,TextureFormat.RGBA32,true);
					tex[i].Apply(false, VRSDKManager.UseThreadedTextureUpload);
				}

				ptd = new PanoTextureData(tex,eyeSize);
				TexData.SetLoadTextureData(ptd);
				UpdateTexture(p);
			}
			
		}else{
			UpdateTexture(p);
		}
	}

	/// <summary>
	/// Uses the same flag that chose the creation path, so textures are filled the same way they
	/// were made.
	/// </summary>
	void UpdateTexture (PanoImageFile p)
	{
		if (VRSDKManager.UseThreadedTextureUpload) {
			UpdateTextureThreaded (p);
		} else {
			UpdateTextureMainThread (p);
		}
	}

	protected void UpdateTextureMainThread(PanoImageFile p){
		ImageSize eyeSize = p.EyeSize[0];
		PtrToColorTask colorTask = new PtrToColorTask(p.EyeDatas,eyeSize.Width,eyeSize.Height,false,
			delegate(PtrToColorTask ptt) {
				// A newer file replaced this one meanwhile and owns the textures now.
				if (content != p) {
					return;
				}
				// Reads the textures from TexData when the callback runs rather than capturing
				// them, and expects one SphereData array per texture.
				PanoTextureData livePtd = TexData.GetLoadTextureData();
				Texture2D[] texs = livePtd.Texs;
				for(int i=0;i<texs.Length;i++){
					Color32[] Pixels = ptt.SphereData[i];
					texs[i].SetPixels32(Pixels);
					texs[i].Apply(true,false);
				}
				OnLoadFinished (p);
			}
		);
		AsyncTaskExecutor.ConcurrentExecutor().EnqueueTask(colorTask);
	}

	protected void UpdateTextureThreaded(PanoImageFile p){
		// Takes the native handles from the live load entry, so the creation step must already
		// have set that entry.
		PanoTextureData livePtd = TexData.GetLoadTextureData();
		TextureUploadTask uploadTask = new TextureUploadTask(livePtd.TexIds,p.EyeUrls,p.EyeDatas,p.EyeSize,
			delegate(TextureUploadTask t) {
				OnLoadFinished (p);
			}
		);
		AsyncTaskExecutor.TextureUploadExecutor().EnqueueTask(uploadTask);
	}
	#endregion	

}
