/*
 * Tasks that turn JPEG files into textures or raw pixel buffers through the native plugin.
 * TextureCreateByPathTask decodes one file into a mipmapped native texture, then wraps the id in
 * an external Texture2D. JpegDecodingTask decodes files into native pixel pointers and sizes, and
 * can split one stereo image into two halves of one buffer. Its scaling subclass reads each header
 * first and decodes at a power-of-two width with half that height. TextureCreateTask asks the
 * plugin for native textures of given sizes. Each task reports by passing itself to its delegate
 * in OnPostExecute.
 */
using System;
using System.Linq;
using UnityEngine;

public class TextureCreateByPathTask : AsyncTask {
    private Action<TextureCreateByPathTask> Delegate;
    public Texture2D Tex;
    public int TexWidth;
    public int TexHeight;
    private int NativeTexId;

    public string FilePath;
    public bool Success;

    public TextureCreateByPathTask(string path, Action<TextureCreateByPathTask> d)
    {
        FilePath = path;
        Delegate = d;
    }

	public override void Cancel()
	{
	}

    public override void OnPreExecute( )
    {
    }

    public override void DoInBackground( )
    {
        NativeTexId = TordelinPluginBase.NewMipmapTextureFromJpegImageAtPath(FilePath, 1.0f, 4, out TexWidth, out TexHeight);
        // Ids of zero or below count as failure and leave Tex null for the delegate.
        Success = NativeTexId > 0 ;
    }

    public override void OnPostExecute( )
    {
        if (Success) {
            // The mipmap flag is true here, matching the mipmapped native texture, whereas
            // JpgTextureLoadingTask passes false.
            Tex = Texture2D.CreateExternalTexture(TexWidth, TexHeight, TextureFormat.ARGB32, true, false, new IntPtr(NativeTexId));
        }
        if (Delegate != null) {
            Delegate(this);
        }
    }

}

public class JpegDecodingTask : AsyncTask  {
    public ImageSize[] Size;
    public IntPtr[] Datas;
    protected string[] Paths;
    protected Action<JpegDecodingTask> Delegate;
    public bool Success;

    public JpegDecodingTask(string[] paths, Action<JpegDecodingTask> d)
    {
        Paths       = paths;
        // One size slot and one pointer slot per path, filled by index in DoInBackground.
        Size        = new ImageSize[Paths.Length];
        Datas       = new IntPtr[Paths.Length];
        Delegate    = d;
    }

    public JpegDecodingTask(string aPath, bool stereo, Action<JpegDecodingTask> d)
    {
        Paths       = new string[] {aPath};
        // A stereo image keeps one path but gets two slots; the second slot is derived after
        // decoding.
        Size        = new ImageSize[stereo?2:1];
        Datas       = new IntPtr[stereo?2:1];
        Delegate    = d;
        Stereo = stereo;
    }
    public JpegDecodingTask(string aPath, Action<JpegDecodingTask> d) : this(aPath, false, d){}
    /// <summary>
    /// Set only by the single-path constructors; the array constructor leaves it false.
    /// </summary>
    public bool Stereo {get; private set;}

    public override void DoInBackground()
    {
        for (var i = 0; i < Paths.Length; i++) {
            // Cancellation is checked between files. Slots after the cancel stay zero and Success
            // keeps its default of false.
            if (IsCancelled())
                return;
            TordelinPlugin.LogDebug("decoding jpeg from path: " + Paths[i]);
            Datas[i] = TordelinPluginBase.ImageLoadScaleFromFile(Paths[i], 1.0f, out Size[i].Width, out Size[i].Height);
            TordelinPlugin.LogDebug("decoding done, native pointer: "+ Datas[i].ToString("X") + ", WxH=" + Size[i] );
        }

        if (Stereo) {
            // The decoded image is treated as two eyes stacked vertically. A 4096x4096 image
            // becomes two 4096x2048 halves, and the second pointer starts 4096×2048×4 bytes after
            // the first, at 4 bytes per pixel.
            var wh = Size[0];
            wh.Height = wh.Height / 2;
            Size[0] = wh;
            Size[1] = wh;
            Datas[1] = new IntPtr(Datas[0].ToInt64() + wh.Width * wh.Height * 4);
        }
        // Every pointer must be non-zero. In stereo mode a zero first pointer still gives a
        // non-zero offset second pointer, but the check fails on the first one.
        Success = Array.TrueForAll(Datas, d => d != IntPtr.Zero);
    }

    public override void OnPostExecute()
    {
        if (this.Delegate != null) {
            this.Delegate(this);
        }
    }
}

public class EquiRectangularPanoJpegDecodingAndScalingTask : JpegDecodingTask 
{
    /// <summary>
    /// Shared by all instances; it is read from the plugin on first use and capped at 8192.
    /// </summary>
    protected static int GpuMaxTexSize;
    protected static int GpuMinTexSize = 256; 
    public EquiRectangularPanoJpegDecodingAndScalingTask(string[] paths, Action<JpegDecodingTask> d) : base(paths, d) {  }
    public EquiRectangularPanoJpegDecodingAndScalingTask(string aPath, Action<JpegDecodingTask> d) : base(aPath, d) { }
    /// <summary>
    /// Halves downward from the cap and returns the first value not above size, or 256 for sizes up
    /// to 256. With a cap of 8192, a width of 6000 gives 4096 and a width of 200 gives 256.
    /// </summary>
    int RoundDownToNearestPowerOf2(int size) {
        if (GpuMaxTexSize == 0) {
            GpuMaxTexSize = TordelinPluginBase.GetMaxTextureSize();
            if (GpuMaxTexSize > 8192) {
                GpuMaxTexSize = 8192;
            }
        }
        if (size <= GpuMinTexSize) {
            return GpuMinTexSize;
        }
        for (int i = GpuMaxTexSize; i > 0; i /= 2) {
            if (i <= size) {
                return i;
            }
        }
        return GpuMinTexSize;
    }

    override public void DoInBackground()
    {
        for (int idx = 0; idx < this.Paths.Length; idx++) {
            // Cancellation is checked only between files, as in JpegDecodingTask.
            if (IsCancelled()) {
                return;
            }
            TordelinPlugin.LogDebug("decoding and scaling jpeg from path: " + this.Paths[idx]);
            int width, height;
            TordelinPluginBase.JpegLoadHeaderFromFile(Paths[idx], out width, out height);
            TordelinPlugin.LogDebug("original size, WxH=" + width + "x" + height);

            Size[idx].Width = RoundDownToNearestPowerOf2(width);
            // Height is forced to half the width, a 2:1 shape, regardless of the file's own
            // height.
            Size[idx].Height = Size[idx].Width / 2;
            Datas[idx] = TordelinPluginBase.JpegLoadAndScaleToSize(Paths[idx], Size[idx].Width, Size[idx].Height);
            TordelinPlugin.LogDebug("decoding done, native pointer: " + Datas[idx].ToString("x") + ", WxH=" + Size[idx].Width + "x" + Size[idx].Height);
        }
        Success = Array.TrueForAll(Datas, d => d != IntPtr.Zero);
    }
}

public class TextureCreateTask : AsyncTask  {
    private Action<TextureCreateTask> Delegate;
    public IntPtr[] TexIds;
    public ImageSize[] Size;
    public int NumTexs;
    public bool Success;
        
    public TextureCreateTask(int num, ImageSize[] size,  Action<TextureCreateTask> d) 
    {
        NumTexs = num;
        Size    = size;
        Delegate    = d;
    }

    public override void DoInBackground()
    {
        if (IsCancelled())
            return;
        // Allocated only after the cancel check, so TexIds stays null if the task was cancelled
        // first.
        TexIds = new IntPtr[NumTexs];
        // Size must hold at least NumTexs entries, and each texture is requested with a zero data
        // pointer.
        for (int i = 0; i < NumTexs; i++) {
            TordelinPlugin.LogDebug( "will create texture with size " + Size[i]);
            TexIds[i] = TordelinPluginBase.NewTextureFromJpegData(IntPtr.Zero, Size[i].Width, Size[i].Height);
        }
        // Set without inspecting the returned ids.
        Success = true;
    }

    public override void OnPostExecute()
    {
        if (Delegate != null) {
            Delegate(this);
        }
    }
}
