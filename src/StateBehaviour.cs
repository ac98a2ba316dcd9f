/*
 * Base class that runs Enter on the first Update after the component becomes active, not on
 * enable, and runs Exit on disable only if Enter already ran. Exit is skipped while the
 * application quits. Subclasses that override Update or OnDisable must call the base versions.
 */
using UnityEngine;

public class StateBehaviour : MonoBehaviour
{
    public bool IsUpdating
    {
        get
        {
            return this.isUpdating;
        }
    }

    public virtual void Enter()
    {
    }

    public virtual void Exit()
    {
    }

    protected virtual void Update()
    {
        if (!this.isUpdating)
        {
            this.isUpdating = true;
            this.Enter();
        }
    }

    protected virtual void OnDisable()
    {
        if (this.isUpdating && !this.isApplicationQuitting)
        {
            this.isUpdating = false;
            this.Exit();
        }
    }

    private void OnApplicationQuit()
    {
        this.isApplicationQuitting = true;
    }

    private bool isUpdating;

    private bool isApplicationQuitting;
}
