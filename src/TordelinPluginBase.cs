using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using StbImageSharp;
using StbImageWriteSharp;
using UnityEngine;

/// <summary>
/// The app's native plugin bridge, done in managed code: the app's folders, JPEG decoding into
/// unmanaged RGBA buffers (4 bytes per pixel, rows top first; FreeData releases them), pano type
/// detection from size and XMP, the Cardboard Camera preload, and a texture registry standing in
/// for the GPU (ids handed to Texture2D.CreateExternalTexture).
/// </summary>
public class TordelinPluginBase
{
    public enum PanoMediaType
    {
        Unspecified,            // not a panorama (and "any type" in queries)
        NormalPano,             // 2:1 equirectangular
        NormalPanoWithGMeta,    // equirectangular with GPano XMP
        Stereo_TopLeftBottomRight,
        Stereo_TopRightBottomLeft,
        CardboardCameraPano     // GPano crop plus the right eye in XMP GImage:Data
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void RenderCallback(int eventID);

    public static string AppDataPath => Application.persistentDataPath;
    public static string AppCachePath => Application.temporaryCachePath;
    public static string DownloadCachePath => Path.Combine(AppCachePath, "download");
    public static string ExtCachePath => Path.Combine(AppCachePath, "ext");
    public static string ExtDcimPath => Path.Combine(StandIn.ExternalStoragePath, "DCIM");
    public static string ExtPicturesPath => Path.Combine(StandIn.ExternalStoragePath, "Pictures");
    public static int CubemapMipmapLevel = 1;
    const int MaxTextureSize = 8192;

    public static void Init()
    {
        foreach (var d in new[] { AppDataPath, AppCachePath, DownloadCachePath, ExtCachePath })
            Directory.CreateDirectory(d);
    }

    /// <summary>No GL context exists here; textures live in the registry, reachable from any thread.</summary>
    public static void SetupLoaderGLContext() { }

    public static int GetMaxTextureSize() => MaxTextureSize;

    // ---- render event: GL.IssuePluginEvent(GetRenderEventFunc(), id) calls back the registered callback
    static RenderCallback renderCallback;
    [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
    static void OnRenderEvent(int eventID)
    {
        try {
            renderCallback?.Invoke(eventID);
        } catch (Exception e) {
            TordelinPlugin.LogError("render event " + eventID + " failed: " + e);
        }
    }
    public static void SetRenderEventCallback(RenderCallback cb) => renderCallback = cb;
    /// <summary>A real unmanaged entry point, as a native plugin's would be.</summary>
    public static unsafe IntPtr GetRenderEventFunc() => (IntPtr)(delegate* unmanaged[Cdecl]<int, void>)&OnRenderEvent;

    // ---- unmanaged image buffers
    static readonly Dictionary<IntPtr, int> buffers = new Dictionary<IntPtr, int>();

    static IntPtr ToNative(byte[] d)
    {
        if (d == null)
            return IntPtr.Zero;
        var p = Marshal.AllocHGlobal(d.Length);
        Marshal.Copy(d, 0, p, d.Length);
        lock (buffers) buffers[p] = d.Length;
        return p;
    }

    /// <summary>Frees a buffer from the loaders; unknown or already freed pointers are ignored.</summary>
    public static void FreeData(IntPtr data)
    {
        lock (buffers) {
            if (!buffers.Remove(data)) {
                TordelinPlugin.LogWarn("FreeData: unknown buffer " + data);
                return;
            }
        }
        Marshal.FreeHGlobal(data);
    }

    // ---- file reading (cached files may be encrypted by encryptionFile)
    static readonly byte[] EncMagic = Encoding.ASCII.GetBytes("TPE1");

    static bool IsEncrypted(byte[] b) => b.Length >= 32 && b.AsSpan(0, 4).SequenceEqual(EncMagic);

    /// <summary>Encrypts a file in place with AES-GCM: "TPE1", 12-byte nonce, 16-byte tag, cipher text.</summary>
    public static bool encryptionFile(string path)
    {
        try {
            var plain = File.ReadAllBytes(path);
            if (IsEncrypted(plain))
                return true;
            var o = new byte[32 + plain.Length];
            EncMagic.CopyTo(o, 0);
            RandomNumberGenerator.Fill(o.AsSpan(4, 12));
            using (var g = new AesGcm(DataSaveTask.encryptionKey(), 16))
                g.Encrypt(o.AsSpan(4, 12), plain, o.AsSpan(32), o.AsSpan(16, 16));
            var tmp = path + ".enc";
            File.WriteAllBytes(tmp, o);
            File.Move(tmp, path, true);
            return true;
        } catch (Exception e) {
            TordelinPlugin.LogWarn("encryptionFile failed: " + path + " " + e.Message);
            return false;
        }
    }

    static byte[] ReadFile(string path)
    {
        var b = File.ReadAllBytes(path);
        if (!IsEncrypted(b))
            return b;
        var plain = new byte[b.Length - 32];
        using (var g = new AesGcm(DataSaveTask.encryptionKey(), 16))
            g.Decrypt(b.AsSpan(4, 12), b.AsSpan(32), b.AsSpan(16, 16), plain);
        return plain;
    }

    /// <summary>The file as a stream: plain files are read in place, encrypted ones decrypted into memory.</summary>
    static Stream OpenRead(string path)
    {
        var fs = File.OpenRead(path);
        var head = new byte[4];
        if (fs.Read(head, 0, 4) < 4 || !head.AsSpan().SequenceEqual(EncMagic)) {
            fs.Position = 0;
            return fs;
        }
        fs.Dispose();
        return new MemoryStream(ReadFile(path));
    }

    // ---- decoding and scaling
    static byte[] Decode(byte[] bytes, out int w, out int h)
    {
        var r = ImageResult.FromMemory(bytes, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
        w = r.Width;
        h = r.Height;
        return r.Data;
    }

    static byte[] DecodeFile(string path, out int w, out int h)
    {
        w = h = 0;
        try {
            return Decode(ReadFile(path), out w, out h);
        } catch (Exception e) {
            TordelinPlugin.LogWarn("decode failed: " + path + " " + e.Message);
            return null;
        }
    }

    /// <summary>Box filter: each target pixel averages the source pixels it covers (at least one).</summary>
    static byte[] Scale(byte[] s, int sw, int sh, int dw, int dh)
    {
        if (sw == dw && sh == dh)
            return s;
        var d = new byte[dw * dh * 4];
        for (int y = 0; y < dh; y++) {
            int y0 = (int)((long)y * sh / dh), y1 = Math.Max(y0 + 1, (int)((long)(y + 1) * sh / dh));
            for (int x = 0; x < dw; x++) {
                int x0 = (int)((long)x * sw / dw), x1 = Math.Max(x0 + 1, (int)((long)(x + 1) * sw / dw));
                int r = 0, g = 0, b = 0, a = 0, n = (y1 - y0) * (x1 - x0);
                for (int yy = y0; yy < y1; yy++)
                    for (int i = (yy * sw + x0) * 4, e = (yy * sw + x1) * 4; i < e; i += 4) {
                        r += s[i]; g += s[i + 1]; b += s[i + 2]; a += s[i + 3];
                    }
                int o = (y * dw + x) * 4;
                d[o] = (byte)(r / n); d[o + 1] = (byte)(g / n); d[o + 2] = (byte)(b / n); d[o + 3] = (byte)(a / n);
            }
        }
        return d;
    }

    static byte[] LoadScaled(string path, float scale, out int w, out int h)
    {
        var d = DecodeFile(path, out int sw, out int sh);
        w = h = 0;
        if (d == null)
            return null;
        w = Math.Max(1, (int)(sw * scale));
        h = Math.Max(1, (int)(sh * scale));
        return Scale(d, sw, sh, w, h);
    }

    static void WriteJpeg(string path, byte[] rgba, int w, int h, int quality)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        var tmp = path + ".tmp";
        using (var fs = File.Create(tmp))
            new ImageWriter().WriteJpg(rgba, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, fs, quality);
        File.Move(tmp, path, true);
    }

    /// <summary>Reads only the image header; width and height stay 0 when the file can't be read.</summary>
    public static bool JpegLoadHeaderFromFile(string path, out int width, out int height)
    {
        width = height = 0;
        try {
            ImageInfo? info;
            using (var s = OpenRead(path))
                info = ImageInfo.FromStream(s);
            if (info == null)
                return false;
            width = info.Value.Width;
            height = info.Value.Height;
            return true;
        } catch (Exception e) {
            TordelinPlugin.LogWarn("read header failed: " + path + " " + e.Message);
            return false;
        }
    }

    /// <summary>Decodes and scales both sides by scale; the RGBA buffer belongs to the caller (FreeData).</summary>
    public static IntPtr ImageLoadScaleFromFile(string path, float scale, out int width, out int height) =>
        ToNative(LoadScaled(path, scale, out width, out height));

    public static IntPtr JpegLoadAndScaleToSize(string path, int width, int height)
    {
        var d = DecodeFile(path, out int sw, out int sh);
        return d == null || width <= 0 || height <= 0 ? IntPtr.Zero : ToNative(Scale(d, sw, sh, width, height));
    }

    public static IntPtr JpegLoadFromMemory(byte[] bytes, int length, out int width, out int height)
    {
        width = height = 0;
        try {
            if (length < bytes.Length)
                bytes = bytes.AsSpan(0, length).ToArray();
            return ToNative(Decode(bytes, out width, out height));
        } catch (Exception e) {
            TordelinPlugin.LogWarn("decode from memory failed: " + e.Message);
            return IntPtr.Zero;
        }
    }

    /// <summary>Writes a JPEG whose longer side is size (smaller images keep their size).</summary>
    public static bool GenerateJpegThumbnailToPath(string srcPath, int size, string dstPath)
    {
        var d = DecodeFile(srcPath, out int w, out int h);
        if (d == null)
            return false;
        int m = Math.Max(w, h);
        int tw = m > size ? Math.Max(1, (int)((long)w * size / m)) : w, th = m > size ? Math.Max(1, (int)((long)h * size / m)) : h;
        try {
            WriteJpeg(dstPath, Scale(d, w, h, tw, th), tw, th, 85);
            return true;
        } catch (Exception e) {
            TordelinPlugin.LogWarn("write thumbnail failed: " + dstPath + " " + e.Message);
            return false;
        }
    }

    /// <summary>FNV-1a 32-bit over the UTF-8 bytes.</summary>
    public static int CStrHash(string s)
    {
        uint h = 2166136261;
        foreach (var b in Encoding.UTF8.GetBytes(s))
            h = (h ^ b) * 16777619;
        return unchecked((int)h);
    }

    // ---- texture registry (the renderer stand-in's GPU memory)
    class NativeTex
    {
        public int W, H, Mips;
        public bool Cube;
        public byte[] Rgba;
    }
    static readonly Dictionary<int, NativeTex> textures = new Dictionary<int, NativeTex>();
    static int nextTexId = 0x10000000; // apart from the engine stand-in's own texture pointers

    static NativeTex GetTex(IntPtr id)
    {
        lock (textures) {
            textures.TryGetValue((int)id, out var t);
            if (t == null)
                TordelinPlugin.LogWarn("unknown native texture " + id);
            return t;
        }
    }

    static void SetTex(NativeTex t, int w, int h, bool cube, int mips, IntPtr data)
    {
        lock (t) {
            t.W = w; t.H = h; t.Cube = cube; t.Mips = Math.Max(1, mips);
            int n = w * h * (cube ? 6 : 1) * 4;
            if (t.Rgba == null || t.Rgba.Length != n)
                t.Rgba = new byte[n];
            if (data != IntPtr.Zero)
                Marshal.Copy(data, t.Rgba, 0, n);
        }
    }

    static IntPtr NewTex(int w, int h, bool cube, int mips, IntPtr data)
    {
        if (w <= 0 || h <= 0 || w > MaxTextureSize || h > MaxTextureSize)
            return IntPtr.Zero;
        var t = new NativeTex();
        SetTex(t, w, h, cube, mips, data);
        lock (textures) {
            textures[++nextTexId] = t;
            return new IntPtr(nextTexId);
        }
    }

    /// <summary>Creates a w x h RGBA texture, filled from data unless it is IntPtr.Zero.</summary>
    public static IntPtr NewTextureFromJpegData(IntPtr data, int width, int height) => NewTex(width, height, false, 1, data);

    /// <summary>Decodes, scales by scale and creates a texture; returns its id (0 on failure).</summary>
    public static unsafe int NewMipmapTextureFromJpegImageAtPath(string path, float scale, int mips, out int width, out int height)
    {
        var d = LoadScaled(path, scale, out width, out height);
        if (d == null)
            return 0;
        // larger than the GPU takes: scaled down to fit
        if (width > MaxTextureSize || height > MaxTextureSize) {
            float f = Math.Min((float)MaxTextureSize / width, (float)MaxTextureSize / height);
            int w = Math.Max(1, (int)(width * f)), h = Math.Max(1, (int)(height * f));
            d = Scale(d, width, height, w, h);
            width = w;
            height = h;
        }
        fixed (byte* p = d)
            return (int)NewTex(width, height, false, mips, (IntPtr)p);
    }

    public static int NewTextureFromJpegImageAtPath(string path, float scale, out int width, out int height) =>
        NewMipmapTextureFromJpegImageAtPath(path, scale, 1, out width, out height);

    /// <summary>
    /// Copies a w x h image into the texture. With resize the texture takes that size; without,
    /// the image lands at the top-left corner, clipped to the texture.
    /// </summary>
    public static bool UploadTexture(IntPtr tex, IntPtr data, int width, int height, bool resize, int mipmapLevel)
    {
        var t = GetTex(tex);
        if (t == null || data == IntPtr.Zero)
            return false;
        lock (t) {
            if (resize || t.Cube || (t.W == width && t.H == height)) {
                SetTex(t, width, height, false, mipmapLevel, data);
                return true;
            }
            int cw = Math.Min(width, t.W) * 4;
            for (int y = 0, n = Math.Min(height, t.H); y < n; y++)
                Marshal.Copy(data + y * width * 4, t.Rgba, y * t.W * 4, cw);
            t.Mips = Math.Max(1, mipmapLevel);
            return true;
        }
    }

    /// <summary>Creates a cubemap from six side x side faces stored one after another (a vertical strip).</summary>
    public static IntPtr NewCubemapTextureFromImageData(IntPtr data, int side, int mipmapLevel) => NewTex(side, side, true, mipmapLevel, data);

    public static bool FillCubemapTexture(IntPtr tex, IntPtr data, int side, int mipmapLevel)
    {
        var t = GetTex(tex);
        if (t == null || data == IntPtr.Zero)
            return false;
        SetTex(t, side, side, true, mipmapLevel, data);
        return true;
    }

    /// <summary>Fills six plain textures, texs[k] with face k of the strip.</summary>
    public static bool Fill6SidedTexture(IntPtr[] texs, IntPtr data, int side)
    {
        if (data == IntPtr.Zero)
            return false;
        bool ok = true;
        for (int k = 0; k < texs.Length && k < 6; k++) {
            var t = GetTex(texs[k]);
            if (t == null)
                ok = false;
            else
                SetTex(t, side, side, false, t.Mips, data + k * side * side * 4);
        }
        return ok;
    }

    public static bool DestroyNativeTexture(IntPtr tex)
    {
        lock (textures) return textures.Remove((int)tex);
    }

    // ---- JPEG markers and XMP
    const string XmpStd = "http://ns.adobe.com/xap/1.0/\0", XmpExt = "http://ns.adobe.com/xmp/extension/\0";

    /// <summary>Reads the frame size and the standard and extended XMP packets (APP1) up to the scan data.</summary>
    static bool ReadJpegHeader(Stream s, out int w, out int h, out string xmp)
    {
        w = h = 0;
        xmp = "";
        var ext = new Dictionary<string, byte[]>();
        if (s.ReadByte() != 0xFF || s.ReadByte() != 0xD8)
            return false;
        while (true) {
            int m = s.ReadByte();
            if (m < 0)
                break;
            if (m != 0xFF)
                continue;
            while ((m = s.ReadByte()) == 0xFF) { }
            if (m < 0 || m == 0xDA || m == 0xD9)
                break;
            if (m == 0x01 || (m >= 0xD0 && m <= 0xD8))
                continue;
            int len = (s.ReadByte() << 8 | s.ReadByte()) - 2;
            if (len < 0)
                break;
            bool sof = m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC;
            if (m != 0xE1 && !sof) {
                s.Seek(len, SeekOrigin.Current);
                continue;
            }
            var p = new byte[len];
            s.ReadExactly(p);
            if (sof && len >= 5) {
                h = p[1] << 8 | p[2];
                w = p[3] << 8 | p[4];
            } else if (StartsWith(p, XmpStd)) {
                xmp += Encoding.UTF8.GetString(p, XmpStd.Length, len - XmpStd.Length);
            } else if (StartsWith(p, XmpExt) && len >= XmpExt.Length + 40) {
                int o = XmpExt.Length;
                var guid = Encoding.ASCII.GetString(p, o, 32);
                int full = p[o + 32] << 24 | p[o + 33] << 16 | p[o + 34] << 8 | p[o + 35];
                int off = p[o + 36] << 24 | p[o + 37] << 16 | p[o + 38] << 8 | p[o + 39];
                if (!ext.TryGetValue(guid, out var buf))
                    ext[guid] = buf = new byte[full];
                Array.Copy(p, o + 40, buf, off, Math.Min(len - o - 40, full - off));
            }
        }
        foreach (var e in ext.Values)
            xmp += Encoding.UTF8.GetString(e);
        return w > 0 && h > 0;
    }

    static bool StartsWith(byte[] p, string prefix) => p.AsSpan().StartsWith(Encoding.ASCII.GetBytes(prefix));

    /// <summary>An XMP property written as attribute (ns:Name="v") or element (&lt;ns:Name&gt;v&lt;/ns:Name&gt;); null if absent.</summary>
    static string XmpValue(string xmp, string name)
    {
        var m = Regex.Match(xmp, name + "\\s*=\\s*[\"']([^\"']*)[\"']|<" + name + ">\\s*([^<]*?)\\s*</");
        return m.Success ? (m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value) : null;
    }

    static int XmpInt(string xmp, string name)
    {
        double.TryParse(XmpValue(xmp, "GPano:" + name), NumberStyles.Float, CultureInfo.InvariantCulture, out double v);
        return (int)v;
    }

    static GPanoMeta ParseGPano(string xmp)
    {
        var g = new GPanoMeta();
        g.GPano_CroppedAreaLeftPixels = XmpInt(xmp, "CroppedAreaLeftPixels");
        g.GPano_CroppedAreaTopPixels = XmpInt(xmp, "CroppedAreaTopPixels");
        g.GPano_CroppedAreaImageWidthPixels = XmpInt(xmp, "CroppedAreaImageWidthPixels");
        g.GPano_CroppedAreaImageHeightPixels = XmpInt(xmp, "CroppedAreaImageHeightPixels");
        g.GPano_FullPanoWidthPixels = XmpInt(xmp, "FullPanoWidthPixels");
        g.GPano_FullPanoHeightPixels = XmpInt(xmp, "FullPanoHeightPixels");
        g.GPano_InitialViewHeadingDegrees = XmpInt(xmp, "InitialViewHeadingDegrees");
        return g;
    }

    /// <summary>
    /// Cardboard Camera XMP (GImage:Data with a GPano crop) first, then GPano equirectangular metadata, then the shape:
    /// 2:1 is a mono pano, 1:1 a top(left)/bottom(right) stereo pano; anything else Unspecified.
    /// </summary>
    public static PanoMediaType DetectPanoType(string path)
    {
        try {
            int w, h;
            string xmp;
            using (var s = OpenRead(path))
                if (!ReadJpegHeader(s, out w, out h, out xmp))
                    return PanoMediaType.Unspecified;
            // the right eye image and its crop (GImage:Data alone is e.g. a Lens Blur photo's original)
            if (XmpValue(xmp, "GImage:Data") != null && XmpInt(xmp, "CroppedAreaImageWidthPixels") > 0)
                return PanoMediaType.CardboardCameraPano;
            var proj = XmpValue(xmp, "GPano:ProjectionType");
            if ((proj != null && proj.Equals("equirectangular", StringComparison.OrdinalIgnoreCase)) || XmpInt(xmp, "FullPanoWidthPixels") > 0)
                return PanoMediaType.NormalPanoWithGMeta;
            if (w == 2 * h)
                return PanoMediaType.NormalPano;
            if (w == h)
                return PanoMediaType.Stereo_TopLeftBottomRight;
        } catch (Exception e) {
            TordelinPlugin.LogWarn("detect pano type failed: " + path + " " + e.Message);
        }
        return PanoMediaType.Unspecified;
    }

    // ---- Cardboard Camera preload
    /// <summary>Average colour along one border (0 top, 1 left, 2 bottom, 3 right) over all images.</summary>
    static AvgColor EdgeAvg(int edge, params (byte[] d, int w, int h)[] imgs)
    {
        long r = 0, g = 0, b = 0, a = 0, n = 0;
        foreach (var im in imgs) {
            bool row = edge % 2 == 0;
            int count = row ? im.w : im.h, fixedPos = edge == 2 ? im.h - 1 : edge == 3 ? im.w - 1 : 0;
            for (int i = 0; i < count; i++, n++) {
                int o = (row ? fixedPos * im.w + i : i * im.w + fixedPos) * 4;
                r += im.d[o]; g += im.d[o + 1]; b += im.d[o + 2]; a += im.d[o + 3];
            }
        }
        n = Math.Max(1, n);
        return new AvgColor { r = (int)(r / n), g = (int)(g / n), b = (int)(b / n), a = (int)(a / n) };
    }

    /// <summary>Places the cropped eye into the full pano canvas; rows above and below take the edge averages.</summary>
    static byte[] Expand(byte[] d, int w, int h, GPanoMeta m, float f, AvgColor top, AvgColor bottom, out int fw, out int fh)
    {
        fw = Math.Max(1, (int)(m.GPano_FullPanoWidthPixels * f));
        fh = Math.Max(1, (int)(m.GPano_FullPanoHeightPixels * f));
        int left = (int)(m.GPano_CroppedAreaLeftPixels * f), topY = (int)(m.GPano_CroppedAreaTopPixels * f);
        var o = new byte[fw * fh * 4];
        for (int y = 0; y < fh; y++) {
            int sy = y - topY;
            for (int x = 0; x < fw; x++) {
                int i = (y * fw + x) * 4, sx = ((x - left) % fw + fw) % fw;
                if (sy >= 0 && sy < h && sx < w) {
                    Array.Copy(d, (sy * w + sx) * 4, o, i, 4);
                } else {
                    var c = sy < h / 2 ? top : bottom;
                    o[i] = (byte)c.r; o[i + 1] = (byte)c.g; o[i + 2] = (byte)c.b; o[i + 3] = 255;
                }
            }
        }
        return o;
    }

    /// <summary>
    /// Splits a Cardboard Camera panorama into outputFolder/&lt;id&gt;_left and _right (".jpg" when
    /// expandToFull, else ".vr.jpg"): the left eye is the main image, the right eye the XMP's
    /// base64 GImage:Data; both are scaled to at most renderSize wide. With useCache, existing
    /// files for the same source (path, size, time) are reused. Fills meta from the GPano crop
    /// fields (source pixels; when expanded, the crop is the whole image) and info from the eyes'
    /// border colours. Returns the positive cache id, or -1.
    /// </summary>
    public static int PreloadCcFromPath(string path, string outputFolder, int renderSize, bool useCache, bool expandToFull, ref GPanoMeta meta, ref EdgeAvgInfo info)
    {
        try {
            var fi = new FileInfo(path);
            int id = CStrHash(path + "|" + fi.Length + "|" + fi.LastWriteTimeUtc.Ticks + "|" + renderSize) & 0x7fffffff;
            if (id == 0)
                id = 1;
            string suffix = expandToFull ? ".jpg" : ".vr.jpg";
            string leftPath = Path.Combine(outputFolder, id + "_left" + suffix), rightPath = Path.Combine(outputFolder, id + "_right" + suffix);
            var bytes = ReadFile(path);
            string xmp;
            using (var s = new MemoryStream(bytes))
                ReadJpegHeader(s, out _, out _, out xmp);
            var m = ParseGPano(xmp);
            int lw = 0, lh = 0, rw = 0, rh = 0;
            byte[] l = null, r = null;
            bool cached = useCache && File.Exists(leftPath) && File.Exists(rightPath);
            if (cached) {
                l = DecodeFile(leftPath, out lw, out lh);
                r = DecodeFile(rightPath, out rw, out rh);
                cached = l != null && r != null;
            }
            if (!cached) {
                var data = XmpValue(xmp, "GImage:Data");
                if (string.IsNullOrEmpty(data)) {
                    TordelinPlugin.LogWarn("no right eye image (GImage:Data) in " + path);
                    return -1;
                }
                l = Decode(bytes, out lw, out lh);
                r = Decode(Convert.FromBase64String(data), out rw, out rh);
                int ow = Math.Min(lw, renderSize), oh = Math.Max(1, (int)((long)lh * ow / lw));
                l = Scale(l, lw, lh, ow, oh);
                r = Scale(r, rw, rh, ow, oh);
                lw = rw = ow;
                lh = rh = oh;
            }
            info.Top = EdgeAvg(0, (l, lw, lh), (r, rw, rh));
            info.Left = EdgeAvg(1, (l, lw, lh), (r, rw, rh));
            info.Bottom = EdgeAvg(2, (l, lw, lh), (r, rw, rh));
            info.Right = EdgeAvg(3, (l, lw, lh), (r, rw, rh));
            bool full = expandToFull && m.GPano_FullPanoWidthPixels > 0 && m.GPano_FullPanoHeightPixels > 0 && m.GPano_CroppedAreaImageWidthPixels > 0;
            if (!cached) {
                if (full) {
                    float f = (float)lw / m.GPano_CroppedAreaImageWidthPixels;
                    l = Expand(l, lw, lh, m, f, info.Top, info.Bottom, out lw, out lh);
                    r = Expand(r, rw, rh, m, f, info.Top, info.Bottom, out rw, out rh);
                }
                WriteJpeg(leftPath, l, lw, lh, 90);
                WriteJpeg(rightPath, r, rw, rh, 90);
            }
            if (full) {
                m.GPano_CroppedAreaLeftPixels = m.GPano_CroppedAreaTopPixels = 0;
                m.GPano_CroppedAreaImageWidthPixels = m.GPano_FullPanoWidthPixels;
                m.GPano_CroppedAreaImageHeightPixels = m.GPano_FullPanoHeightPixels;
            }
            meta = m;
            return id;
        } catch (Exception e) {
            TordelinPlugin.LogWarn("cardboard camera preload failed: " + path + " " + e.Message);
            return -1;
        }
    }
}
