/*
 * Owns three task executors held in static fields, creating each in Awake only if it does not
 * exist yet, so later instances reuse them. Worker threads inside the executors run background
 * work. Update pumps each executor's main-thread queue so the pre- and post-execution stages run
 * on Unity's main thread: on Oculus all three are pumped every frame, elsewhere one per frame in
 * rotation. When the uploader runs on the render thread, a coroutine issues a native plugin event
 * at the end of each frame, and the callback for that event runs one render-thread task. OnDestroy
 * tells all three to stop.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class AsyncTaskExecutor : MonoBehaviour
{
    /// <summary>
    /// Length of the non-Oculus rotation in frames; Update only checks remainders 0, 1 and 2, one
    /// per executor, so it relies on this being 3.
    /// </summary>
    static int executeStep = 3;
    static AysncTaskExecutorBacker sequencialExecutor;
    static AysncTaskExecutorBacker concurrentExecutor;
    static AysncTaskExecutorBacker textureUploadExecutor;

    /// <summary>
    /// Frame counter for the rotation; it only advances on non-Oculus platforms.
    /// </summary>
    long frameCount;

    public static AysncTaskExecutorBacker SequencialExecutor ()
    {
        return sequencialExecutor;
    }

    public static AysncTaskExecutorBacker ConcurrentExecutor ()
    {
        return concurrentExecutor;
    }

    public static AysncTaskExecutorBacker TextureUploadExecutor ()
    {
        return textureUploadExecutor;
    }

    void OnDestroy ()
    {
        if (textureUploadExecutor != null) {
            textureUploadExecutor.Quit ();
        }
        if (concurrentExecutor != null) {
            concurrentExecutor.Quit ();
        }
        if (sequencialExecutor != null) {
            sequencialExecutor.Quit ();
        }
    }

    void Awake ()
    {
        if (sequencialExecutor == null) {
            sequencialExecutor = new AysncTaskExecutorBacker ();
            sequencialExecutor.Concurrency = 1;
            sequencialExecutor.Alive = true;
            sequencialExecutor.Name = "SEQ";
            sequencialExecutor.Init ();
        }

        if (textureUploadExecutor == null) {
            // Threaded upload gets one worker thread; otherwise MainThreadTaskExecutorBacker with
            // concurrency 0 starts no threads and runs every stage inside ProcessEventQueue.
            if (VRSDKManager.UseThreadedTextureUpload) {
                textureUploadExecutor = new AysncTaskExecutorBacker ();
                textureUploadExecutor.Concurrency = 1;
            } else {
                textureUploadExecutor = new MainThreadTaskExecutorBacker ();
                textureUploadExecutor.Concurrency = 0;
            }
            textureUploadExecutor.TextureExecutor = true;
            textureUploadExecutor.Alive = true;
            textureUploadExecutor.Name = "UPLOADER";
            textureUploadExecutor.OnStatusChange = (status) => {
                
            };
            textureUploadExecutor.Init ();
            // ExcuteOnRenderThread is read right after Init, so it must already be set by then for
            // the render-event coroutine to start.
            if (textureUploadExecutor.ExcuteOnRenderThread) {
                StartCoroutine(IssueRenderEvent());
            }
        }


        if (concurrentExecutor == null) {
            concurrentExecutor = new AysncTaskExecutorBacker ();
            // Oculus gets two worker threads, so up to two tasks run their background stage at
            // once; the name records the count, e.g. "CONC:2".
            concurrentExecutor.Concurrency = VRSDKManager.IsOculusPlatform ? 2 : 1;
            concurrentExecutor.Alive = true;
            concurrentExecutor.Name = "CONC:" + concurrentExecutor.Concurrency;
            concurrentExecutor.Init ();
        }
    }

    void Update ()
    {
        if (VRSDKManager.IsOculusPlatform) {
            if (textureUploadExecutor != null) {
                textureUploadExecutor.ProcessEventQueue ();
            }
            if (sequencialExecutor != null) {
                sequencialExecutor.ProcessEventQueue ();
            }
            if (concurrentExecutor != null) {
                concurrentExecutor.ProcessEventQueue ();
            }
        } else {
            // Example: frames 0, 3 and 6 pump the uploader, frames 1, 4 and 7 the sequential
            // executor, and frames 2, 5 and 8 the concurrent one, so each executor is pumped every
            // third frame.
            if (frameCount % executeStep == 0 && textureUploadExecutor != null) {
                textureUploadExecutor.ProcessEventQueue ();
            }
            if (frameCount % executeStep == 1 && sequencialExecutor != null) {
                sequencialExecutor.ProcessEventQueue ();
            }
            if (frameCount % executeStep == 2 && concurrentExecutor != null) {
                concurrentExecutor.ProcessEventQueue ();
            }
            frameCount++;
        }
    }

    IEnumerator IssueRenderEvent ()
    {
        IntPtr re = TordelinPluginBase.GetRenderEventFunc ();
        TordelinPluginBase.RenderCallback cb = OnRenderEvent;
        TordelinPluginBase.SetRenderEventCallback (cb);
        while (true) {
            // The event is issued only after WaitForEndOfFrame and only while a render task is
            // queued, so the plugin calls OnRenderEvent on the render thread at most once per such
            // frame.
            yield return new WaitForEndOfFrame ();
            if (textureUploadExecutor.HasRenderEvent) {
                GL.IssuePluginEvent (re, 2);
            }
        }
    }

    void OnRenderEvent (int eventID)
    {
        // Runs at most one queued render-thread task for each event.
        textureUploadExecutor.Render_ProcessEvent ();
    }
}
