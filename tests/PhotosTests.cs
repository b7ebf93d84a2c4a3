/*
 * Writes a phone's storage of small generated JPEGs, some with XMP metadata, then opens My Photos
 * and checks what the local scan lists and how it types each pano. It also checks how folders
 * nest, what is cached between runs, and what each pano shows on the sphere. WriteFiles runs
 * inside Start, before the scene comes up, so the first scan sees every file. Cells counts only
 * active page cells, and Titles sorts them ordinally so that checks do not depend on layout order.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using StbImageWriteSharp;
using UnityEngine;
using Xunit;

public class PhotosTests : SceneTest
{
	// A plain-colour JPEG, with an XMP packet (APP1) right after SOI when given.
	static byte[] Jpeg(int w, int h, byte r, byte g, byte b, string xmp = null)
	{
		// Three bytes per pixel, filled with a single solid colour.
		var px = new byte[w * h * 3];
		for (int i = 0; i < px.Length; i += 3) { px[i] = r; px[i + 1] = g; px[i + 2] = b; }
		var ms = new MemoryStream();
		new ImageWriter().WriteJpg(px, w, h, ColorComponents.RedGreenBlue, ms, 95);
		var j = ms.ToArray();
		if (xmp == null) return j;
		// The payload is the XMP namespace identifier and a NUL, then an xmpmeta whose
		// rdf:Description carries the given attributes.
		var p = Encoding.UTF8.GetBytes("http://ns.adobe.com/xap/1.0/\0<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:Description " + xmp + "/></x:xmpmeta>");
		// The APP1 marker and its big-endian length, which counts the two length bytes plus the
		// payload, are spliced in after the two SOI bytes.
		return j.Take(2).Concat(new byte[] { 0xFF, 0xE1, (byte)((p.Length + 2) >> 8), (byte)(p.Length + 2) }).Concat(p).Concat(j.Skip(2)).ToArray();
	}

	/// <summary>
	/// Creates the parent folder so that callers can write straight to the returned path.
	/// </summary>
	string Sd(string rel) { var f = Path.Combine(Data, "sdcard", rel); Directory.CreateDirectory(Path.GetDirectoryName(f)); return f; }

	// The phone's folders: panos of each kind, a sub-folder, an empty folder and files to leave out.
	void WriteFiles()
	{
		File.WriteAllBytes(Sd("DCIM/mono.jpg"), Jpeg(64, 32, 200, 30, 30));
		File.WriteAllBytes(Sd("DCIM/Trip/sub.jpg"), Jpeg(64, 32, 250, 150, 0));
		// photo.jpg (4:3), pano_jpg (no .jpg extension), lensblur (GImage data only) and the Empty
		// folder never show up among the titles below.
		File.WriteAllBytes(Sd("DCIM/photo.jpg"), Jpeg(40, 30, 90, 90, 90));
		File.WriteAllBytes(Sd("DCIM/pano_jpg"), Jpeg(64, 32, 90, 90, 90));
		File.WriteAllBytes(Sd("DCIM/lensblur.jpg"), Jpeg(40, 30, 90, 90, 90, "GImage:Mime=\"image/jpeg\" GImage:Data=\"" + Convert.ToBase64String(Jpeg(40, 30, 1, 2, 3)) + "\""));
		Directory.CreateDirectory(Sd("DCIM/Empty/x"));
		// A square image is typed as top-left/bottom-right stereo.
		File.WriteAllBytes(Sd("Pictures/stereo.jpg"), Jpeg(32, 32, 30, 200, 30));
		File.WriteAllBytes(Sd("Pictures/gpano.jpg"), Jpeg(60, 20, 30, 30, 200, "GPano:ProjectionType=\"equirectangular\" GPano:FullPanoWidthPixels=\"60\""));
		// Cardboard Camera: the left eye with the crop in GPano and the right eye in GImage:Data.
		File.WriteAllBytes(Sd("Oculus/360Photos/cc.jpg"), Jpeg(48, 16, 128, 0, 128, "GPano:CroppedAreaLeftPixels=\"0\" GPano:CroppedAreaTopPixels=\"8\" GPano:CroppedAreaImageWidthPixels=\"48\" " +
			"GPano:CroppedAreaImageHeightPixels=\"16\" GPano:FullPanoWidthPixels=\"48\" GPano:FullPanoHeightPixels=\"32\" GImage:Data=\"" + Convert.ToBase64String(Jpeg(48, 16, 0, 200, 200)) + "\""));
	}

	FileExplorer Explorer => DataSourceManager.Instance.LocalFilesSource();
	static PanoCell[] Cells => View.Cells.Where(c => c.gameObject.activeSelf).ToArray();
	static string[] Titles => Cells.Select(c => c.text.text).OrderBy(t => t, StringComparer.Ordinal).ToArray();

	void StartPhotos()
	{
		Start(WriteFiles);
		Host.Command("tap SceneCanvas/FeedList/My Photos");
	}

	[Fact]
	public void MyPhotosListsScannedPanosByTypeInTheirFoldersWithThumbnails()
	{
		StartPhotos();
		Assert.True(RunUntil(() => Explorer.Loaded && Cells.All(c => c.thumbImage.overrideSprite != null)));
		// Trip appears as a folder cell holding its pano, while the files that are left out and
		// the Empty folder do not appear.
		Assert.Equal(new[] { "Trip", "cc", "gpano", "mono", "stereo" }, Titles);
		// A 2:1 plain image is NormalPano, a GPano projection is NormalPanoWithGMeta, and a GPano
		// crop with GImage data is CardboardCameraPano.
		Assert.Equal(new[] { "cc:CardboardCameraPano", "gpano:NormalPanoWithGMeta", "mono:NormalPano", "stereo:Stereo_TopLeftBottomRight", "sub:NormalPano" },
			Explorer.ResultFiles.Select(p => p.Title() + ":" + p.PanoType).OrderBy(s => s, StringComparer.Ordinal));
		Host.Command("tap SceneCanvas/MainContent/PageView/" + Cells.Single(c => c.text.text == "Trip").name);
		Assert.Equal(new[] { "sub" }, Titles);
	}

	[Fact]
	public void SecondStartShowsTheCachedListBeforeTheRescan()
	{
		StartPhotos();
		string db = Cached("file_entires_v2.json_db");
		// Waits until the scan's database is on disk and loading has ended before restarting.
		Assert.True(RunUntil(() => File.Exists(db) && !Explorer.Loading));
		Restart();
		Host.Command("tap SceneCanvas/FeedList/My Photos");
		Assert.True(RunUntil(() => Cells.Length > 0));
		// Cells are already shown from the cache while Loading is still true, so before the rescan
		// finishes.
		Assert.True(Explorer.Loading);
		Assert.Equal(new[] { "Trip", "cc", "gpano", "mono", "stereo" }, Titles);
		// A reload reads the cache again in place of the list, not beside it.
		Assert.True(RunUntil(() => !Explorer.Loading));
		Explorer.LoadAndRecheckDb();
		Assert.True(RunUntil(() => !Explorer.Loading));
		// The count is five, not ten, because the reload replaced the list instead of adding to
		// it.
		Assert.Equal(5, Explorer.ResultFiles.Count);
	}

	[Theory]
	[InlineData("mono", 64, 32, false)]
	[InlineData("stereo", 32, 16, true)]
	[InlineData("cc", 48, 16, true)]
	public void TappingALocalPanoShowsItOnTheSphere(string title, int w, int h, bool stereo)
	{
		StartPhotos();
		Assert.True(RunUntil(() => Explorer.Loaded));
		Host.Command("tap SceneCanvas/MainContent/PageView/" + Cells.Single(c => c.text.text == title).name);
		Texture Eye(string e) => GameObject.Find("PhotoSphere/Sphere/" + e).GetComponent<Renderer>().material.mainTexture;
		Assert.True(RunUntil(() => Eye("Left") != null && (!stereo || Eye("Right") != null)));
		// The 32x32 stereo image gives 32x16 per eye, and cc's eyes are its two 48x16 images.
		Assert.Equal((w, h), (Eye("Left").width, Eye("Left").height));
		if (stereo) Assert.NotSame(Eye("Left"), Eye("Right"));
		if (title != "cc") return;
		// The preload wrote both eyes to the cache and read the crop and the eyes' edge colours.
		var cc = Explorer.ResultFiles.Single(p => p.Title() == "cc");
		// Once preloaded, each eye URL is a local cache file.
		Assert.All(cc.EyeUrls, u => Assert.True(File.Exists(u)));
		Assert.Equal((8, 16, 32), (cc.PanoMeta.GPano_CroppedAreaTopPixels, cc.PanoMeta.GPano_CroppedAreaImageHeightPixels, cc.PanoMeta.GPano_FullPanoHeightPixels));
		// Averaging the left eye's 128,0,128 with the right eye's 0,200,200 gives about 64 and
		// 100, with room for JPEG error.
		Assert.InRange(cc.avgInfo.Top.r, 60, 68);
		Assert.InRange(cc.avgInfo.Top.g, 96, 104);
	}
}
