// Stand-in for the Unity engine: finds the UI graphics under a screen point on its canvas (screen-space canvases).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class GraphicRaycaster : UIBehaviour
    {
        internal static readonly List<GraphicRaycaster> s_Active = new List<GraphicRaycaster>();

        protected override void OnEnable()
        {
            base.OnEnable();
            s_Active.Add(this);
        }

        protected override void OnDisable()
        {
            s_Active.Remove(this);
            base.OnDisable();
        }

        // The canvas covers the screen: its lower left corner is screen point (0, 0), its upper
        // right is (Screen.width, Screen.height).
        private Vector2 ScreenToWorld(Vector2 screenPoint, Vector3[] corners)
        {
            var canvasRect = GetComponent<RectTransform>();
            if (canvasRect == null || Screen.width <= 0 || Screen.height <= 0)
                return screenPoint;
            canvasRect.GetWorldCorners(corners);
            return new Vector2(
                corners[0].x + screenPoint.x * (corners[2].x - corners[0].x) / Screen.width,
                corners[0].y + screenPoint.y * (corners[2].y - corners[0].y) / Screen.height);
        }

        // Adds every active raycast-target graphic under the pointer, frontmost (drawn last) first.
        public virtual void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var hits = new List<RaycastResult>();
            var graphics = GetComponentsInChildren<Graphic>();
            var corners = new Vector3[4];
            Vector2 p = ScreenToWorld(eventData.position, corners);
            for (int i = 0; i < graphics.Length; i++)
            {
                var graphic = graphics[i];
                if (!graphic.raycastTarget || !graphic.IsActive() || graphic.rectTransform == null)
                    continue;
                graphic.rectTransform.GetWorldCorners(corners);
                if (p.x < corners[0].x || p.x > corners[2].x || p.y < corners[0].y || p.y > corners[2].y)
                    continue;
                hits.Add(new RaycastResult { gameObject = graphic.gameObject, depth = i });
            }
            hits.Reverse();
            resultAppendList.AddRange(hits);
        }
    }
}
