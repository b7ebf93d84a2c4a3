/*
 * Defines the lifecycle hooks an executor drives (OnPreExecute, DoInBackground and OnPostExecute)
 * along with a cooperative cancel flag. Two tasks built on delegates are included. BackgroundTask
 * runs Background in DoInBackground and PostAction in OnPostExecute. MainThreadTask does all its
 * work in OnPreExecute and nothing in DoInBackground. Each static helper queues a new task on the
 * concurrent executor.
 */
using System;

public abstract class AsyncTask
{
    /// <summary>
    /// Volatile, so a write from one thread is seen by readers on other threads without a lock;
    /// nothing in these classes assigns it.
    /// </summary>
    public volatile TaskStatus Status;
    /// <summary>
    /// Cancellation is only a flag, so running work stops only where it checks IsCancelled.
    /// </summary>
    private bool cancelled;

    public enum TaskStatus
    {
        Created,
        Waiting,
        Running,
        Cancelled,
        Succeeded,
        Failed,
        PostExecution,
    }
    public abstract void DoInBackground();

    protected AsyncTask()
    {
    }

    public virtual void OnPreExecute()
    {}

	public virtual void Cancel()
	{
		this.cancelled = true;
	}

	public virtual bool IsCancelled()
	{
		return this.cancelled;
	}

    public virtual void OnPostExecute()
    {}
}

public class BackgroundTask : AsyncTask
{
    public Action<BackgroundTask> Background;
    public Action<BackgroundTask> PostAction;

    public BackgroundTask(Action<BackgroundTask> task, Action<BackgroundTask> post = null)
    {
        Background  = task;
        PostAction  = post;
    }

	override public void DoInBackground() 
	{
        // Only Background is skipped; PostAction in OnPostExecute does not check the flag.
        if (IsCancelled()) {
            return;
        }
        if (Background != null) {
            Background(this);
        }
	}

	override public void OnPostExecute() 
	{
		if (PostAction != null) {
			PostAction (this);
		}
	}

	static public void ExecuteConcurrent(Action<BackgroundTask> t, Action<BackgroundTask> post = null)
	{
		var task = new BackgroundTask (t,post);
		AsyncTaskExecutor.ConcurrentExecutor ().EnqueueTask (task);
	}
}

public class MainThreadTask : AsyncTask
{
	public Action<MainThreadTask> task;
	public MainThreadTask(Action<MainThreadTask> t)
	{
        task = t;
	}

    override public void OnPreExecute()
    {
        if(task != null) {
            task(this);
        }
    }

    override public void DoInBackground()
    {}

	static public void ExecuteConcurrent(Action<MainThreadTask> t)
	{
		var task = new MainThreadTask (t);
		AsyncTaskExecutor.ConcurrentExecutor ().EnqueueTask (task);
	}
}
