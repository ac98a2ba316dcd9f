/*
 * Spins a RectTransform about Z by speed degrees each frame while rotating is true. The direction
 * is set when StartRotating runs, and ResetRotation restores the rotation captured at Start.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class RTRotator : MonoBehaviour {

    public Direction direction;
    public bool rotating;

    public float speed = 1;

    /// <summary>
    /// Sign of the Z step. It stays -1 until StartRotating maps direction: Clockwise gives -1 and
    /// CounterClockwise gives +1.
    /// </summary>
    private float _direction = -1;

    private RectTransform rt;
    private Quaternion startRotation;

    void Start() {
        rt = this.GetComponent<RectTransform>();
        startRotation = rt.localRotation;
        if (rotating)
            StartRotating();
    }

    void Update() {
        if (rotating) {
            // rt is assigned only in Start, so nothing turns before then.
            if (rt == null) {
                return;
            }
            // The step is applied per frame, not per second, so the turn rate follows the frame
            // rate.
            rt.Rotate(new Vector3(0, 0, _direction * speed));
        }
    }

    public void StartRotating() {
        switch (direction) {
            case Direction.Clockwise: _direction = -1; break;
            case Direction.CounterClockwise: _direction = 1; break;
        }
        rotating = true;
    }

    public void StopRotating() {
        rotating = false;
    }

    public void ResetRotation() {
        if (rt == null) {
            return;
        }
        rt.localRotation = startRotation;
    }


    public enum Direction {
        Clockwise,
        CounterClockwise
    }
}
