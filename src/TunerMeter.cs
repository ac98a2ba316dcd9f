/*
 * Builds a vertical column of meter lights and lights one of them to show a value from -1 to 1.
 * Start lays out background and light objects. SetValue picks the target light and a ramp
 * direction, and Update moves a fractional ramp position toward that light at 40 lights per
 * second. When the rounded position changes, the previous light is switched off and the new one
 * on. While in tune, the target is forced to the middle light.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class TunerMeter : MonoBehaviour {
    public bool newTuner;
    public bool UseInTuneColorForMiddleLight;
    public const float ValueMin = -1;
    public const float ValueMax = 1;
    /// <summary>
    /// Odd counts give a true middle light at index (lightCount - 1) / 2, which the layout and
    /// in-tune colouring single out.
    /// </summary>
    public int lightCount = 29;

    public int lightGap;
    public float middleLightPadding;
    public Gradient gradient;
    public Color targetColor, offPitchColor, inTuneColor;

    public GameObject targetPrefab, lightOffPrefab;
    public TunerMeterLight lightOnPrefab, targetLightOnPrefab;

    public GameObject lightContainer;
    private TunerMeterLight[] lights;

    public bool IsActive = true;

    private float targetValue;
    private float updateDelta;
    /// <summary>
    /// Fractional light position moved by Update; -1 means no light is lit yet.
    /// </summary>
    private float currentRamp = -1;

    private bool needsUpdate;

    private bool inTune;

    public float Value {
        get { return targetValue; }
        set { SetValue(value); }
    }

    public void SetInTune(bool inTune) {
        this.inTune = inTune;
        SetValue(targetValue);
    }

    public void OnTargetStringSelected(int stringIndex) {
        this.IsActive = true;
    }

    private void Start() {
        RectTransform lightContainerTransform = lightContainer.GetComponent<RectTransform>();
        float containerHeight = lightContainerTransform.rect.height;
        // With newTuner, two extra slots are reserved so the middle light can be three slots tall.
        float lightHeight = containerHeight / (lightCount + (newTuner == true ? 2 : 0));

        int currentIndex;
        for (int i = 0; i < lightCount; ++i) {
            GameObject backgroundGO = Instantiate(lightOffPrefab);
            backgroundGO.transform.SetParent(lightContainerTransform, false);
            if (newTuner == true) {
                backgroundGO.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, lightContainerTransform.parent.GetComponent<RectTransform>().rect.height / (lightCount + 2) - lightGap);
                backgroundGO.GetComponent<Image>().color = gradient.Evaluate((float)i / lightCount);
            }
            // With newTuner, lights above the middle move up two slots. For 29 lights, indices
            // 0-13 use slots 0-13, the middle (14) uses slot 15 spanning slots 14-16, and 15-28
            // use slots 17-30, filling all 31 slots.
            currentIndex = i + ((newTuner == true && i > (lightCount / 2f) ? 2 : 0));
            if (newTuner && i == (lightCount - 1) / 2) {
                currentIndex = i + 1;
                backgroundGO.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 3 * lightContainerTransform.parent.GetComponent<RectTransform>().rect.height / (lightCount + 2) - lightGap);
                backgroundGO.GetComponent<Image>().color = targetColor;                
            }
            // Slot centres are measured from the container's centre, and getOffsetY pushes lights
            // below or above the middle apart by middleLightPadding.
            backgroundGO.transform.localPosition = new Vector3(0, (currentIndex + 0.5f) * lightHeight - 0.5f * containerHeight + getOffsetY(i), 0);
            backgroundGO.name = "Background " + (currentIndex);
        }

        // Without newTuner, a separate target marker sits at the container's centre.
        if (!newTuner) {
            GameObject targetGO = Instantiate(targetPrefab);
            targetGO.transform.SetParent(lightContainerTransform, false);
            targetGO.transform.localPosition = new Vector3(0, 0, 0);
            targetGO.name = "Target " + "";
        }

        lights = new TunerMeterLight[lightCount];
        for (int i = 0; i < lightCount; ++i) {
            // The middle light may use its own prefab. The lights array is indexed by light index,
            // not by layout slot.
            TunerMeterLight lightPrefab = (targetLightOnPrefab != null && i == (lightCount - 1) / 2) ? targetLightOnPrefab : lightOnPrefab;
            TunerMeterLight lightGO = Instantiate(lightPrefab);
            lightGO.transform.SetParent(lightContainerTransform, false);
            if (newTuner == true) {
                lightGO.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, lightContainerTransform.parent.GetComponent<RectTransform>().rect.height / (lightCount + 2) - lightGap);
                lightGO.GetComponent<Image>().color = offPitchColor;
            }
            currentIndex = i + ((newTuner == true && i > (lightCount / 2f) ? 2 : 0));
            if (newTuner && i == (lightCount - 1) / 2) {
                currentIndex = i + 1;
                lightGO.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 3 * lightContainerTransform.parent.GetComponent<RectTransform>().rect.height / (lightCount + 2) - lightGap);
                lightGO.GetComponent<Image>().color = inTuneColor;
            }
            lightGO.transform.localPosition = new Vector3(0, (currentIndex + 0.5f) * lightHeight - 0.5f * containerHeight + getOffsetY(i), 0);
            lightGO.name = "Light " + (currentIndex);
            lights[i] = lightGO;
        }
    }

    private float getOffsetY(int lightIndex) {
        int middleIndex = (lightCount - 1) / 2;
        if(lightIndex < middleIndex) {
            return -middleLightPadding;
        } else if(lightIndex > middleIndex) {
            return middleLightPadding;
        } else {
            return 0;
        }
    }

    private void Update() {
        // While inactive, all lights are forced off every frame.
        if (!IsActive) {
            allLightsOff();
            return;
        }

        int lastRampIndex = RampToIndex(currentRamp);
        int targetIndex = ClampIndex(ValueToIndex(targetValue));

        // Snaps to the target once it is closer than one frame's step, so the ramp does not
        // overshoot and oscillate.
        if (Mathf.Abs(targetIndex - currentRamp) < Mathf.Abs(updateDelta * Time.deltaTime)) {
            currentRamp = targetIndex;
            updateDelta = 0;
        }
        else {
            currentRamp += updateDelta * Time.deltaTime;
        }

        int rampIndex = RampToIndex(currentRamp);

        // needsUpdate also carries requests from SetValue, so the current light is refreshed even
        // when the ramp index has not moved.
        needsUpdate = needsUpdate || (rampIndex != lastRampIndex);
        if (needsUpdate) {
            if (IsValidIndex(lastRampIndex)) {
                lights[lastRampIndex].SetOff();
            }

            if (IsValidIndex(rampIndex)) {
                // The middle light's colour follows the in-tune flag, showing inTuneColor or
                // white.
                if (UseInTuneColorForMiddleLight && rampIndex == (lightCount - 1) / 2) {
                    lights[rampIndex].GetComponent<Image>().color = inTune ? inTuneColor : Color.white;
                }
                lights[rampIndex].SetOn();
            }

            needsUpdate = false;
        }
    }

    public void Reset() {
        targetValue = 0;
        // Value 0 maps to the middle index, so the ramp restarts there; lights are switched off
        // only once Start has created them.
        currentRamp = ValueToIndex(targetValue);
        updateDelta = 0;
        needsUpdate = false;
        if (lights != null) {
            allLightsOff();
        }
    }

    private void allLightsOff() {
        for (int i = 0; i != lightCount; ++i) {
            lights[i].SetOff();
        }
    }

    private void SetValue(float value) {
        // targetValue becomes 0 while in tune, so SetInTune(false) reapplies 0 rather than the
        // last reading until Value is set again.
        targetValue = inTune ? 0 : value;

        int lastRampIndex = RampToIndex(currentRamp);
        int targetIndex = ClampIndex(ValueToIndex(targetValue));
        float dir = (float)(targetIndex > lastRampIndex ? 1.0 : -1.0);
        // Ramp speed is 40 light positions per second. Moving from the middle to the top of 29
        // lights (14 steps) takes about 0.35 s.
        updateDelta = (20.0f * 2) * dir;
        needsUpdate = true;
    }

    private bool IsValidIndex(int index) {
        return 0 <= index && index < lightCount;
    }

    private int RampToIndex(float ramp) {
        return Mathf.RoundToInt(ramp);
    }

    /// <summary>
    /// Maps -1 to 1 onto 0 to lightCount - 1 with rounding. For 29 lights, 0 gives 14, 1 gives 28,
    /// and -0.5 gives round(0.25 × 28) = 7; out-of-range values yield indices that callers clamp.
    /// </summary>
    private int ValueToIndex(float value) {
        float normalized = NormalizedValue(value);
        int index = Mathf.RoundToInt(normalized * (lightCount - 1));
        return index;
    }
    private float IndexToValue(int index) {
        float normalized = (float)(index) / (lightCount - 1);
        float value = normalized * (ValueMax - ValueMin) + ValueMin;
        return value;
    }

    private float NormalizedValue(float value) {
        return (value - ValueMin) / (ValueMax - ValueMin);
    }

    private int ClampIndex(int index) {
        if (index >= lightCount) {
            return (lightCount - 1);
        } else if (index < 0) {
            return 0;
        } else {
            return index;
        }
    }
}
