/*
 * Runs every stage of each queued task on the main thread; it is used with Concurrency 0, so Init
 * starts no worker threads. Each ProcessEventQueue call looks at the head of TaskQueue without
 * removing it and moves that task one stage forward: OnPreExecute, then DoInBackground, then
 * OnPostExecute, after which the task is removed. Tasks therefore run one at a time in queue
 * order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Fabric.Crashlytics;

using UnityEngine;

public class MainThreadTaskExecutorBacker: AysncTaskExecutorBacker
{
    public MainThreadTaskExecutorBacker ()
    {
    }
    public override void ProcessEventQueue ()
    {
        while (Alive) {
            AsyncTask t = null;
            lock (TaskQueue) {
                if (TaskQueue.Count > 0) {
                    // The head is peeked and not removed, so the same task comes back on each call
                    // until its post stage removes it.
                    t = TaskQueue.First ();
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

            switch (t.Status) {
            // Example: a task enqueued as Waiting takes three calls to finish; pumped every third
            // frame on non-Oculus platforms, that is nine frames.
            case AsyncTask.TaskStatus.Waiting:
                try {
                    t.OnPreExecute ();
                } catch (Exception ex) {
                    TordelinPlugin.LogWarn(t + " OnPreExecute throw an Exception:" + ex);
                    TordelinPlugin.LogWarn(t + " StackTrace:\n" + ex.StackTrace);
                    Crashlytics.RecordCustomException("AsyncTask pre execute", ex.Message, ex.StackTrace);
                }

                t.Status = AsyncTask.TaskStatus.Running;
                return;
            case AsyncTask.TaskStatus.Running:
                try {
                    t.DoInBackground ();
                    if (t.Status == AsyncTask.TaskStatus.Running) {
                        t.Status = AsyncTask.TaskStatus.Succeeded;
                    }
                } catch (Exception e) {
                    TordelinPlugin.LogWarn ("doInBackground exception:" + e);
                    TordelinPlugin.LogWarn(t + " StackTrace:\n" + e.StackTrace);
                    if (t.Status == AsyncTask.TaskStatus.Running) {
                        t.Status = AsyncTask.TaskStatus.Failed;
                    }
                }
                return;
            // A head task whose status is Cancelled goes straight to OnPostExecute and removal,
            // skipping DoInBackground.
            case AsyncTask.TaskStatus.Cancelled:
            case AsyncTask.TaskStatus.Succeeded:
            case AsyncTask.TaskStatus.Failed:
                try {
                    t.OnPostExecute ();
                } catch (Exception ex) {
                    TordelinPlugin.LogWarn(t + " OnPostExecute throw an Exception:" + ex);
                    TordelinPlugin.LogWarn(t + " StackTrace:\n" + ex.StackTrace);
                    Crashlytics.RecordCustomException("AsyncTask post execute", ex.Message, ex.StackTrace);
                }
                // finish; go to post execution state
                t.Status = AsyncTask.TaskStatus.PostExecution;

                lock (TaskQueue) {
                    TaskQueue.Remove (t);
                }
                return;
            // Any other status, including PostExecution, logs a warning and leaves the task where
            // it is.
            default:
                TordelinPlugin.LogWarn(t + " has invalid internal state: " + t.Status);
                return;
            }

        }
    }
}
