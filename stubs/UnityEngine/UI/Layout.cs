// Stand-in for the Unity engine: UI layout settings (groups, element sizes, fitters); layout itself is not run.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        float preferredWidth { get; }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement
    {
        public RectOffset padding { get; set; } = new RectOffset(0, 0, 0, 0);

        public abstract float preferredWidth { get; }

        // A child's preferred width: the largest its layout elements ask for, else its own width.
        protected static float ChildPreferredWidth(RectTransform child)
        {
            float width = -1f;
            foreach (var element in child.GetComponents<ILayoutElement>())
                width = Mathf.Max(width, element.preferredWidth);
            return width >= 0f ? width : child.rect.width;
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }

        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        // The padding, the active children's preferred widths side by side, and the spacing between them.
        public override float preferredWidth
        {
            get
            {
                float width = padding.left + padding.right;
                int count = 0;
                foreach (Transform child in transform)
                {
                    var rect = child as RectTransform ?? child.GetComponent<RectTransform>();
                    if (rect == null || !child.gameObject.activeInHierarchy)
                        continue;
                    width += ChildPreferredWidth(rect);
                    count++;
                }
                return count > 0 ? width + spacing * (count - 1) : width;
            }
        }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        // Children stacked vertically: the widest child's preferred width plus the padding.
        public override float preferredWidth
        {
            get
            {
                float width = 0f;
                foreach (Transform child in transform)
                {
                    var rect = child as RectTransform ?? child.GetComponent<RectTransform>();
                    if (rect != null && child.gameObject.activeInHierarchy)
                        width = Mathf.Max(width, ChildPreferredWidth(rect));
                }
                return width + padding.left + padding.right;
            }
        }
    }

    public class LayoutElement : UIBehaviour, ILayoutElement
    {
        public virtual float minWidth { get; set; } = -1f;
        public virtual float preferredWidth { get; set; } = -1f;
        public virtual float preferredHeight { get; set; } = -1f;
    }

    public class ContentSizeFitter : UIBehaviour
    {
    }
}
