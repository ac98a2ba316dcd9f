/*
 * Runs ThreadFunction on a worker thread. A coroutine waits for it with WaitFor, which calls
 * OnFinished on the main thread once the job is done.
 */
using System.Collections;
using System.Threading;

public abstract class ThreadedJob
{
    private readonly object handle = new object();
    private bool isDone;
    private Thread thread;

    public bool IsDone
    {
        get
        {
            lock (handle)
            {
                return isDone;
            }
        }
        private set
        {
            lock (handle)
            {
                isDone = value;
            }
        }
    }

    public virtual void Start()
    {
        thread = new Thread(Run);
        thread.IsBackground = true;
        thread.Start();
    }

    protected abstract void ThreadFunction();

    protected virtual void OnFinished()
    {
    }

    public virtual bool Update()
    {
        if (IsDone)
        {
            OnFinished();
            return true;
        }
        return false;
    }

    public IEnumerator WaitFor()
    {
        while (!Update())
        {
            yield return null;
        }
    }

    private void Run()
    {
        ThreadFunction();
        IsDone = true;
    }
}
