/*
 * Lets a coroutine wait on a Task. MoveNext keeps returning true until the continuation attached
 * in the constructor clears running, which happens once the task finishes, faults or is cancelled.
 */
using System.Collections;
using System.Threading.Tasks;

public class TaskToIEnumerator<T> : IEnumerator
{
    public readonly Task<T> task;
    bool running = true;
    public TaskToIEnumerator (Task<T> task) {
        this.task = task;
        task.ContinueWith (t => running = false);
    }

    public bool MoveNext () {
        return running;
    }

    public void Reset () {
        throw new System.NotSupportedException ();
    }

    public object Current {
        get { return null; }
    }
}
