/*
 * On a compatible platform, shows or hides the controller and turns song row auto ripple on or off
 * depending on whether Solnetor mode is active. It also sets Play mode and switches from audio to
 * symbolic chord detection. The first entry in Solnetor mode also sets the guitar audio
 * configuration to None. OnPractice and OnPlay switch the controller between Learn and Play.
 */
using UnityEngine;

// Main logic controlling Solnetor
public class SolnetorManager : StateBehaviour
{
    public SolnetorController controller;
    public SongRowManager songRowManager;

    public override void Enter()
    {
        if (SolnetorBinding.IsCompatiblePlatform)
        {
            if (AccessManager.IsSolnetorModeActive && !PlayerProfile.GetBool("solnetor_initialized", false))
            {
                // Turn off regular guitar audio when in Solnetor mode for the first time.
                PlayerProfile.SetBool("solnetor_initialized", true);
                (new PersistentAudioSessionInstrumentConfiguration()).GuitarConfiguration = GuitarConfiguration.None;
            }

            controller.gameObject.SetActive(AccessManager.IsSolnetorModeActive);
            songRowManager.AutoRipple = !AccessManager.IsSolnetorModeActive;

            // Play mode is set even when the controller is hidden, so the strum detector is
            // rewired on every entry.
            controller.mode = SolnetorController.Mode.Play;

            // Solnetor does not work with audio chord detection
            if (AccessManager.IsSolnetorModeActive && ChordDetectionMethodController.IsAudioChordDetectionEnabled)
            {
                ChordDetectionMethodController.SetPreferredMethod(ChordDetectionMethodController.Method.Symbolic);
            }
        }
        else
        {
            // On other platforms nothing is configured, and only a log line is written.
            Debug.Log("Solnetor requires Android SDK version " + 21 + "\n");

        }
    }

    public void OnPractice()
    {
        controller.mode = SolnetorController.Mode.Learn;
    }

    public void OnPlay()
    {
        controller.mode = SolnetorController.Mode.Play;
    }
}
