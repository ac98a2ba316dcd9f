/*
 * Logs a songbook-sourced tuner_started analytics event whenever this state is entered.
 */
using Peldevio.Remoting;

public class BrinotiaSongbookTunerController : StateBehaviour {
    public override void Enter() {
        base.Enter();
        RemotingManager.Analytics.Track("tuner_started", "source", "songbook");
    }
}
