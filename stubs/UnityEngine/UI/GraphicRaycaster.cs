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

        // Adds every active raycast-target graphic under the pointer, frontmost (drawn last) first.
        public virtual void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var hits = new List<RaycastResult>();
            var graphics = GetComponentsInChildren<Graphic>();
            var corners = new Vector3[4];
            for (int i = 0; i < graphics.Length; i++)
            {
                var graphic = graphics[i];
                if (!graphic.raycastTarget || !graphic.IsActive() || graphic.rectTransform == null)
                    continue;
                graphic.rectTransform.GetWorldCorners(corners);
                Vector2 p = eventData.position;
                if (p.x < corners[0].x || p.x > corners[2].x || p.y < corners[0].y || p.y > corners[2].y)
                    continue;
                hits.Add(new RaycastResult
                {
                    gameObject = graphic.gameObject,
                    depth = i,
                    screenPosition = eventData.position
                });
            }
            for (int i = hits.Count - 1; i >= 0; i--)
            {
                var hit = hits[i];
                hit.index = resultAppendList.Count;
                resultAppendList.Add(hit);
            }
        }
    }
}
