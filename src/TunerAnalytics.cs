/*
 * Reports tuner analytics: entering this state marks the current view as "tuner_" plus the stored
 * mode's label, and selecting a mode stores it, tracks the selection and updates the view.
 */
using Peldevio;
using Peldevio.Remoting;

public class TunerAnalytics : StateBehaviour
{
	[UnityEngine.SerializeField]
	private int currentMode;

	public override void Enter()
	{
		base.Enter();
		CurrentViewTracker.SetCurrent("tuner_" + TunerModeToAnalyticsValue(currentMode), GetType().ToString(), false);
	}

	public void OnSelectedTunerMode(int mode)
	{
		currentMode = mode;
		RemotingManager.Analytics.Track("select_tuning_mode", "tuning_mode", TunerModeToAnalyticsValue(mode));
		CurrentViewTracker.SetCurrent("tuner_" + TunerModeToAnalyticsValue(mode), GetType().ToString(), false);
	}

	/// <summary>
	/// Modes 0–3 map to labels; anything else, such as -1 or 4, yields "invalid".
	/// </summary>
	private string TunerModeToAnalyticsValue(int mode)
	{
		switch (mode)
		{
			case 0:
				return "manual";
			case 1:
				return "automatic";
			case 2:
				return "reference";
			case 3:
				return "chromatic";
			default:
				return "invalid";
		}
	}
}
