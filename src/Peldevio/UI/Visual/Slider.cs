/*
 * A Unity slider that also fires the serialized onBeginEditing event on pointer down and
 * onEndEditing on pointer up, each after the base handling. Set changes the value without sending
 * onValueChanged.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Peldevio.UI.Visual {

	public class Slider : UnityEngine.UI.Slider {

		[SerializeField] private UnityEvent onBeginEditing = new UnityEvent();
		[SerializeField] private UnityEvent onEndEditing = new UnityEvent();

		public override void OnPointerDown (PointerEventData eventData) {
			base.OnPointerDown (eventData);
			onBeginEditing.Invoke ();
		}

		public override void OnPointerUp (PointerEventData eventData) {
			base.OnPointerUp (eventData);
			onEndEditing.Invoke ();
		}

		public void Set (float value) {
			Set (value, false);
		}

	}

}
