/*
 * Shows or hides a set of widgets around bursts of activity, counting nested begin and end calls.
 * Beginning activity reveals the widgets when activityRevealsHideables is set and hides them
 * otherwise. Ending reverses that, either at once or after hidingDuration seconds.
 */
using UnityEngine;

public class HideableUIController : StateBehaviour
{
	[SerializeField]
	private HideableUIWidget[] hideables;

	public bool activityRevealsHideables;

	public float hidingDuration = 2f;

	private int activityCount;

	public override void Exit()
	{
		base.Exit();
		this.activityCount = 0;
		base.CancelInvoke("EndActivity");
		this.EndActivity();
	}

	public void OnActivity()
	{
		this.OnBeginActivity();
		this.OnEndActivity(false);
	}

	public void OnActivityDelayed()
	{
		this.OnBeginActivity();
		this.OnEndActivity(true);
	}

	public void OnBeginActivity()
	{
		base.CancelInvoke("EndActivity");
		this.BeginActivity();
		this.activityCount++;
	}

	public void OnEndActivity()
	{
		this.OnEndActivity(false);
	}

	public void OnEndActivityDelayed()
	{
		this.OnEndActivity(true);
	}

	private void OnEndActivity(bool delayed)
	{
		base.CancelInvoke("EndActivity");
		// Only the last open activity ends it. After two begins, the first end drops the count to
		// 1 and the second ends the activity; ends at zero do nothing.
		if (this.activityCount == 1)
		{
			if (delayed)
			{
				// Invoke names the method by string, so renaming EndActivity breaks both this
				// delayed end and the CancelInvoke calls.
				base.Invoke("EndActivity", this.hidingDuration);
			}
			else
			{
				this.EndActivity();
			}
			this.activityCount = 0;
		}
		else if (this.activityCount > 0)
		{
			this.activityCount--;
		}
	}

	public void Reset()
	{
		base.CancelInvoke("EndActivity");
		this.activityCount = 0;
		this.EndActivity();
	}

	private void BeginActivity()
	{
		foreach (HideableUIWidget hideableUIWidget in this.hideables)
		{
			if (hideableUIWidget != null)
			{
				if (this.activityRevealsHideables)
				{
					hideableUIWidget.Show();
				}
				else
				{
					hideableUIWidget.Hide();
				}
			}
		}
	}

	private void EndActivity()
	{
		foreach (HideableUIWidget hideableUIWidget in this.hideables)
		{
			if (hideableUIWidget != null)
			{
				if (this.activityRevealsHideables)
				{
					hideableUIWidget.Hide();
				}
				else
				{
					hideableUIWidget.Show();
				}
			}
		}
	}
}
