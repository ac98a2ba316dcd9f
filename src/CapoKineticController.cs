/*
 * Lets the user drag a capo graphic: a vertical flick attaches or detaches it, and while it is
 * attached a horizontal drag picks fret 1 to 7. Each change is written to fingerPosMgr.capoPos,
 * the change flag is raised, and the two drag-hint objects are swapped to match.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CapoKineticController : MonoBehaviour
{
	public GameObject DragHorizontal;
	public GameObject DragVertical;
	public RectTransform position;
	public DragHandler handler;
	public VerticalFingerPositionsManager fingerPosMgr;
	public bool capoEnabled;
	
	void Start ()
	{
		// The handler is added at runtime, so Initialize must follow at once; OnDrag dereferences
		// the controller reference that Initialize stores.
		handler = gameObject.AddComponent<DragHandler> ();
		handler.Initialize (this);
	}
	
	public class DragHandler : EventTrigger
	{
		
		private CapoKineticController capo;
		private float fretLenght;
		private bool hasMoved;
		
		public void Initialize (CapoKineticController capoRef)
		{
			capo = capoRef;
			fretLenght = capo.fingerPosMgr.gameObject.GetComponent<RectTransform> ().rect.width;
		}
		
		public override void OnDrag (PointerEventData data)
		{
			// The thresholds test the delta of a single drag event, so only an upward move of more
			// than 20 pixels within one event detaches an enabled capo.
			if (data.delta.y > 20 && capo.capoEnabled) {
				capo.position.anchoredPosition = new Vector2 (50f, 155f);
				capo.fingerPosMgr.capoPos = 0;
				capo.fingerPosMgr.change = true;
				capo.DragVertical.SetActive (true);
				capo.DragHorizontal.SetActive (false);
				capo.capoEnabled = false;
			} else if (data.delta.y < -20 && !capo.capoEnabled) {
				capo.position.anchoredPosition = new Vector2 (50f, 0f);
				capo.fingerPosMgr.capoPos = 1;
				capo.fingerPosMgr.change = true;
				capo.DragVertical.SetActive (false);
				capo.DragHorizontal.SetActive (true);
				capo.capoEnabled = true;
			} else if (capo.capoEnabled) {
				// The fret is the pointer's share of screen width in twelfths, truncated and then
				// clamped to 1..7. On a 1200-pixel screen, x=450 gives 4, and x=50 gives 0, which
				// is raised to 1.
				int xFret = (int)(data.position.x * 12 / Screen.width);
				
				if (xFret < 1)
					xFret = 1;
				if (xFret > 7)
					xFret = 7;
				
				capo.fingerPosMgr.capoPos = xFret;
				// calculates the fret location
				capo.position.anchoredPosition = new Vector2 (50f + capo.fingerPosMgr.CapoIncrement (), 0);
				capo.fingerPosMgr.change = true;
				
				if (xFret != 1) {
					capo.DragHorizontal.SetActive (false);
				} else {
					capo.DragHorizontal.SetActive (true);
				}
				
			}
		}
		
		public override void OnEndDrag (PointerEventData data)
		{
			hasMoved = false;
		}
	}
}
