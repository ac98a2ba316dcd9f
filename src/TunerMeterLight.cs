/*
 * Drives one meter light through its Graphic's alpha: SetOn snaps to full, SetOff fades out over
 * FadeDuration, and Flash jumps to 0.75 and then fades. Kill zeroes the CanvasRenderer alpha at
 * once. Reset also moves the light last among its siblings so it draws on top.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Graphic))]
public class TunerMeterLight : MonoBehaviour {
    public const float FadeDuration = 0.5f;

    private Graphic graphic;

    /// <summary>
    /// Until Start caches the Graphic, SetState, SetOn and SetOff do nothing.
    /// </summary>
    private void Start() {
        this.graphic = GetComponent<Graphic>();
        Reset();
    }

    private void OnEnable() {
        Kill();
    }

    public void Reset() {
        Kill();
        transform.SetAsLastSibling();
    }

    public void SetState(bool state) {
        if (state) {
            if (this.graphic != null) {
                this.graphic.CrossFadeAlpha(1f, 0f, false);
            }
        }
        else {
            if (this.graphic != null) {
                this.graphic.CrossFadeAlpha(0f, FadeDuration, false);
            }
        }
    }

    public void Flash() {
        if (this.graphic != null) {
            this.graphic.CrossFadeAlpha(0.75f, 0f, false);
        }
        SetOff();
    }

    public void SetOn() {
        SetState(true);
    }

    public void SetOff() {
        SetState(false);
    }

    public void Kill() {
        CanvasRenderer renderer = GetComponent<CanvasRenderer>();
        if (renderer != null) {
            renderer.SetAlpha(0f);
        }
    }
}
