/*
 * Relays a Slider's drag as three float events: begin on pointer down, update on every value
 * change, and end on pointer up, each carrying the slider's current value.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Slider))]
    public class SliderEvents : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public UnityEventWithFloat onSliderBegin, onSliderUpdate, onSliderEnd;

        private Slider slider;
        private void Awake()
        {
            // Awake caches the required Slider and subscribes once; onValueChanged also fires for
            // values set from code, so onSliderUpdate can run with no drag at all.
            slider = GetComponent<Slider>();
            slider.onValueChanged.AddListener(value =>
            {
                onSliderUpdate.Invoke(value);
            });
        }

        public void OnPointerDown(PointerEventData data)
        {
            onSliderBegin.Invoke(slider.value);
        }
        public void OnPointerUp(PointerEventData data)
        {
            onSliderEnd.Invoke(slider.value);
        }
    }
}
