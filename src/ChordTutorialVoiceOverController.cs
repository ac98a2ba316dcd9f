/*
 * Plays the tutorial voice-over for the current onboarding chord phase one second after the state
 * is entered, unless the state is left first.
 */
using UnityEngine;

public class ChordTutorialVoiceOverController : StateBehaviour {
    public TutorialVoiceOver tutorialVoiceOver;

    public override void Enter()
    {
        Invoke("PlayVoiceOverClip", 1f);
    }

    public override void Exit()
    {
        CancelInvoke("PlayVoiceOverClip");
    }

    public void PlayVoiceOverClip() {
        tutorialVoiceOver.PlayOtherVoiceOver(Onboard.chordsToPlayPhase - 1);
    }
}
