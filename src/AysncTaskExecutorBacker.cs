/*
 * Runs AsyncTask objects through a fixed lifecycle split across threads. Init starts Concurrency
 * worker threads that pull tasks from a shared FIFO queue. Each task's OnPreExecute and
 * OnPostExecute are handed to a main-thread queue that ProcessEventQueue drains. DoInBackground
 * runs on the worker, or on the render thread through Render_ProcessEvent when
 * ExcuteOnRenderThread is set. Workers and the main thread coordinate only through task status
 * values, each spinning in 1 ms sleeps until the other side moves a task on through Waiting,
 * Running, a finished status and then PostExecution. Quit clears Alive and wakes idle workers so
 * their loops end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using Fabric.Crashlytics;

using UnityEngine;

public class AysncTaskExecutorBacker
{
    public enum ExecutorStatus
    {
        Idle,
        Running,
    }
    public string Name;
    /// <summary>
    /// Tasks not yet taken by a worker. The list is guarded by locking the list itself, and it is
    /// also the monitor that workers wait on.
    /// </summary>
    protected LinkedList<AsyncTask> TaskQueue = new LinkedList<AsyncTask>();
    /// <summary>
    /// Tasks waiting for a main-thread stage; a task appears here once for OnPreExecute and again
    /// later for OnPostExecute.
    /// </summary>
    private LinkedList<AsyncTask> MainEventQueue = new LinkedList<AsyncTask>();
    /// <summary>
    /// Tasks whose DoInBackground must run on the render thread; the head stays in the list until
    /// it has run, so HasRenderEvent stays true meanwhile.
    /// </summary>
    private LinkedList<AsyncTask> RenderEventQueue = new LinkedList<AsyncTask>();
    /// <summary>
    /// Number of worker threads that Init starts; zero starts none.
    /// </summary>
    public int Concurrency = 1;

    public bool ExcuteOnRenderThread = false;
    public bool TextureExecutor = false;
    public ExecutorStatus Status = ExecutorStatus.Idle;
    public Action<ExecutorStatus> OnStatusChange;

    public bool Alive = false;

    override public string ToString ()
    {
        return string.Format ("runner[{0}]", Name);    
    }

    public bool HasRenderEvent {
        get {
            lock (RenderEventQueue) {
                return RenderEventQueue.Count > 0;
            }
        }
    }

    public void Init ()
    {
        // Each thread runs RunNextTask until Alive is false, so Alive must be set before Init or
        // the threads exit at once.
        for (int i = 0; i < Concurrency; i++) {
            Thread t = new Thread (() => { RunNextTask ();});
            t.Name = string.Format ("{0} Thread {1}", this, i);
            t.Start ();
        }
        TordelinPlugin.LogDebug (this + ": async task executor thread started with concurrency setting=" + Concurrency);
    }

    public void Quit ()
    {
        Alive = false;
        // PulseAll wakes workers blocked in Monitor.Wait; they loop, see Alive false and exit.
        // Workers spinning on a task status also check Alive and leave.
        lock (TaskQueue) {
            Monitor.PulseAll (TaskQueue);
        }
    }

    /// <summary>
    /// Handles at most one main-thread stage per call, since every branch returns, so a backlog of
    /// n events takes n calls. Status and OnStatusChange change only when the state flips between
    /// Idle and Running.
    /// </summary>
    public virtual void ProcessEventQueue ()
    {
        while (Alive) {
            AsyncTask t = null;
            lock(MainEventQueue) {
                if (MainEventQueue.Count > 0) {
                    t = MainEventQueue.First ();
                    MainEventQueue.RemoveFirst ();
                }

            }
            if (t == null) {
                if (Status != ExecutorStatus.Idle) {
                    Status = ExecutorStatus.Idle;
                    if (OnStatusChange != null) {
                        OnStatusChange (Status);
                    }
                }
                return;
            }

            if (Status != ExecutorStatus.Running) {
                Status = ExecutorStatus.Running;
                if (OnStatusChange != null) {
                    OnStatusChange (Status);
                }
            }

            // Waiting means a worker has just queued the task for OnPreExecute; setting Running
            // afterwards releases that worker's spin wait, even when OnPreExecute threw.
            switch (t.Status) {
            case AsyncTask.TaskStatus.Waiting:
                try {
                    t.OnPreExecute ();
                } catch (Exception ex) {
                    TordelinPlugin.LogWarn(t + " OnPreExecute throw an Exception:" + ex);
                    Crashlytics.RecordCustomException("AsyncTask pre execute", ex.Message, ex.StackTrace);
                }

                t.Status = AsyncTask.TaskStatus.Running;
                return;
            case AsyncTask.TaskStatus.Cancelled:
            case AsyncTask.TaskStatus.Succeeded:
            case AsyncTask.TaskStatus.Failed:
                // A finished status means DoInBackground is over; setting PostExecution releases
                // the worker to fetch its next task.
                try {
                    t.OnPostExecute ();
                } catch (Exception ex) {
                    TordelinPlugin.LogWarn(t + " OnPostExecute throw an Exception:" + ex);
                    Crashlytics.RecordCustomException("AsyncTask post execute", ex.Message, ex.StackTrace);
                }
                // finish; go to post execution state
                t.Status = AsyncTask.TaskStatus.PostExecution;
                return;
            default:
                TordelinPlugin.LogWarn(t + " has invalid internal state: " + t.Status);
                return;
            }

        }
    }

    /// <summary>
    /// Status is set to Waiting under the same lock as the add, so a worker that takes the task
    /// always sees Waiting. Returns this for chaining.
    /// </summary>
    public AysncTaskExecutorBacker EnqueueTask (AsyncTask t)
    {
        lock (TaskQueue) {
            TaskQueue.AddLast (t);
            t.Status = AsyncTask.TaskStatus.Waiting;
            Monitor.PulseAll (TaskQueue);
        }
        TordelinPlugin.LogDebug (this + "'s current queue length: " + TaskQueue.Count ());
        return this;
    }

    /// <summary>
    /// Called from the plugin's render callback. The status moves to Succeeded or Failed only if it
    /// is still Running, so a Cancelled status is kept. Either change ends the worker's spin wait
    /// in RunNextTask.
    /// </summary>
    public void Render_ProcessEvent ()
    {
        AsyncTask t = null;
        lock(RenderEventQueue) {
            if (RenderEventQueue.Count > 0) {
                t = RenderEventQueue.First ();
            }
        }
        if (t == null) {
            return;
        }
        try {
            TordelinPlugin.LogDebug (this + " is running on render thread");
            t.DoInBackground ();
            if (t.Status == AsyncTask.TaskStatus.Running) {
                t.Status = AsyncTask.TaskStatus.Succeeded;
            }
        } catch (Exception e) {
            TordelinPlugin.LogDebug ("doInBackground exception:" + e);
            if (t.Status == AsyncTask.TaskStatus.Running) {
                t.Status = AsyncTask.TaskStatus.Failed;
            }
        }
        lock(RenderEventQueue) {
            RenderEventQueue.RemoveFirst ();
        }
    }

    /// <summary>
    /// Worker loop. A worker blocks until the main thread has finished a task's OnPostExecute
    /// before it fetches another, so with Concurrency 1 tasks finish strictly in queue order.
    /// </summary>
    public void RunNextTask ()
    {
        if (TextureExecutor) {
            // Texture executors set up the plugin's loader GL context on this thread before any
            // upload runs here.
            TordelinPluginBase.SetupLoaderGLContext ();
        }

        while (Alive) {
            AsyncTask t = null;
            lock (TaskQueue) {
                if (TaskQueue.Count () == 0) {
                    TordelinPlugin.LogDebug (this + " is waiting on empty queue.");
                    // Wait returns on a pulse from EnqueueTask or Quit; t stays null, so the loop
                    // checks Alive and the queue again.
                    Monitor.Wait (TaskQueue);
                } else {
                    TordelinPlugin.LogDebug (this + " is fetching one task from queue.");
                    t = TaskQueue.First ();
                    TaskQueue.RemoveFirst ();
                }
            }
            // Tasks cancelled while queued are dropped: none of their stages run.
            if (t != null && t.Status != AsyncTask.TaskStatus.Cancelled) {
                TordelinPlugin.LogDebug (this + " is running with task: " + t);
                if (t.Status != AsyncTask.TaskStatus.Cancelled) {
                    lock (MainEventQueue) { 
                        MainEventQueue.AddLast (t);
                    }
                    // The main thread sets Running only after OnPreExecute, so DoInBackground
                    // never starts before it; a Quit meanwhile ends the wait and the thread.
                    while (t.Status != AsyncTask.TaskStatus.Running && Alive) {
                        Thread.Sleep (1);
                    }
                    if (!Alive) {
                        break;
                    }
                }
                // Example: EnqueueTask sets Waiting, the main thread runs OnPreExecute and sets
                // Running, the worker runs DoInBackground and sets Succeeded, then the main thread
                // runs OnPostExecute and sets PostExecution, and the worker moves on.
                t.Status = AsyncTask.TaskStatus.Running;
                // Render-thread mode: the worker only queues the task and waits, and
                // Render_ProcessEvent moves the task out of Running.
                if (ExcuteOnRenderThread) {
                    lock (RenderEventQueue) {
                        RenderEventQueue.AddLast (t);
                    }
                    {
                        bool hasPrint = false;
                        while (t.Status == AsyncTask.TaskStatus.Running) {
                            if (!hasPrint) {
                                TordelinPlugin.LogDebug ("Waiting render commend done");
                                hasPrint = true;
                            }
                            Thread.Sleep (1);
                        }
                    }
                    TordelinPlugin.LogDebug ("render commend done, doing post");

                    // A task whose status is Cancelled by now is not handed back, so its
                    // OnPostExecute does not run through this path.
                    if (t.Status != AsyncTask.TaskStatus.Cancelled) {
                        lock (MainEventQueue) { 
                            MainEventQueue.AddLast (t);
                        }
                        // wait till processed by main thread
                        while (t.Status != AsyncTask.TaskStatus.PostExecution && Alive) {
                            Thread.Sleep (1);
                        }
                    }
                } else {
                    try {
                        // Status is promoted only if it is still Running, so a status that
                        // DoInBackground changed itself is kept.
                        t.DoInBackground ();
                        if (t.Status == AsyncTask.TaskStatus.Running) {
                            t.Status = AsyncTask.TaskStatus.Succeeded;
                        }
                    } catch (Exception e) {
                        TordelinPlugin.LogWarn ("doInBackground exception:" + e);
                        if (t.Status == AsyncTask.TaskStatus.Running) {
                            t.Status = AsyncTask.TaskStatus.Failed;
                        }
                        // The crash report is posted through MainThreadTask instead of being sent
                        // from this worker thread.
                        MainThreadTask.ExecuteConcurrent((obj) => { 
                            Crashlytics.RecordCustomException(t + "doInBackground", e.Message, e.StackTrace);
                        });
                    } finally {
                        // The finally block hands the task back for OnPostExecute on success and
                        // on failure alike.
                        if (t.Status != AsyncTask.TaskStatus.Cancelled) {
                            lock (MainEventQueue) { 
                                MainEventQueue.AddLast (t);
                            }
                            // wait till processed by main thread
                            while (t.Status != AsyncTask.TaskStatus.PostExecution && Alive) {
                                Thread.Sleep (1);
                            }
                        }
                    }
                }
            }
        }
        UnityEngine.Debug.Log (this + ": thread quit");
    }
}
