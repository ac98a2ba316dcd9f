/*
 * Turns the level saved under "pianoke_level" into UnityEvents for the scene. Each level fires
 * three events: the chord list, whether transpose is allowed, and one event for that specific
 * level. Start applies the stored level once and then subscribes to later changes of that key.
 * OnDestroy removes exactly the handler that Start added.
 */
using Utility.Collections;
using UnityEngine.Events;

public class PianokeLevelObserver : UnityEngine.MonoBehaviour
{
    public UnityEventWithStringList onChordsChanged;
    public UnityEventWithBool onEnableTransposeChanged;
    public UnityEvent onEnableSingleFingerWhiteKeys;
    public UnityEvent onEnableSingleFingerAllKeys;
    public UnityEvent onEnableDoubleFingerWhiteKeys;
    public UnityEvent onEnableDoubleFingerAllKeys;
    public UnityEvent onEnableRightHandWhiteKeys;
    public UnityEvent onEnableRightHandAllKeys;
    public UnityEvent onEnableBothHandsWhiteKeys;
    public UnityEvent onEnableBothHandsAllKeys;

    /// <summary>
    /// Holds the unsubscribe action created in Start; it is null before Start and after OnDestroy.
    /// </summary>
    private System.Action removeLevelHandler;

    private void Start()
    {
        // Defaults to SingleFingerWhiteKeys when no level has been stored.
        UpdateChords((PianokeLevelController.PianokeLevel)PlayerProfile.GetProperty("pianoke_level", (int)PianokeLevelController.PianokeLevel.SingleFingerWhiteKeys));
        var previousHandlers = PlayerProfile.nameToUpdateEvent["pianoke_level"];
        PlayerProfile.nameToUpdateEvent["pianoke_level"] += (name, value) =>
        {
            UpdateChords((PianokeLevelController.PianokeLevel)value);
        };
        // Subtracting the handlers that existed before isolates the lambda just added. That gives
        // a delegate that can be removed later without touching other subscribers.
        var levelHandler = PlayerProfile.nameToUpdateEvent["pianoke_level"] - previousHandlers;
        removeLevelHandler = () => PlayerProfile.nameToUpdateEvent["pianoke_level"] -= levelHandler;
    }

    private void OnDestroy()
    {
        if (removeLevelHandler != null)
        {
            // Runs at most once, because the field is cleared right after.
            removeLevelHandler();
            removeLevelHandler = null;
        }
    }

    private void UpdateChords(PianokeLevelController.PianokeLevel level)
    {
        // The "WhiteKeys" levels get EasyChords and no transpose; the "AllKeys" levels get
        // AllChords with transpose.
        switch (level)
        {
            case PianokeLevelController.PianokeLevel.SingleFingerWhiteKeys:
                onChordsChanged.Invoke(PianokeLevelController.EasyChords);
                onEnableTransposeChanged.Invoke(false);
                onEnableSingleFingerWhiteKeys.Invoke();
            break;
            case PianokeLevelController.PianokeLevel.SingleFingerAllKeys:
                onChordsChanged.Invoke(PianokeLevelController.AllChords);
                onEnableTransposeChanged.Invoke(true);
                onEnableSingleFingerAllKeys.Invoke();
            break;
            case PianokeLevelController.PianokeLevel.DoubleFingerWhiteKeys:
                onChordsChanged.Invoke(PianokeLevelController.EasyChords);
                onEnableTransposeChanged.Invoke(false);
                onEnableDoubleFingerWhiteKeys.Invoke();
            break;
            case PianokeLevelController.PianokeLevel.DoubleFingerAllKeys:
                onChordsChanged.Invoke(PianokeLevelController.AllChords);
                onEnableTransposeChanged.Invoke(true);
                onEnableDoubleFingerAllKeys.Invoke();
            break;
            case PianokeLevelController.PianokeLevel.RightHandWhiteKeys:
                onChordsChanged.Invoke(PianokeLevelController.EasyChords);
                onEnableTransposeChanged.Invoke(false);
                onEnableRightHandWhiteKeys.Invoke();
            break;
            case PianokeLevelController.PianokeLevel.RightHandAllKeys:
                onChordsChanged.Invoke(PianokeLevelController.AllChords);
                onEnableTransposeChanged.Invoke(true);
                onEnableRightHandAllKeys.Invoke();
            break;
            case PianokeLevelController.PianokeLevel.BothHandsWhiteKeys:
                onChordsChanged.Invoke(PianokeLevelController.EasyChords);
                onEnableTransposeChanged.Invoke(false);
                onEnableBothHandsWhiteKeys.Invoke();
            break;
            case PianokeLevelController.PianokeLevel.BothHandsAllKeys:
                onChordsChanged.Invoke(PianokeLevelController.AllChords);
                onEnableTransposeChanged.Invoke(true);
                onEnableBothHandsAllKeys.Invoke();
            break;
        }
    }
}
