// Stand-in for the Unity engine (UnityEngine.RectTransform): keeps anchors, pivot and size; the rect is computed from them and the parent's rect.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        /// <summary>The size taken from the parent through stretched anchors.</summary>
        private Vector2 AnchorSpan()
        {
            RectTransform parentRect = parent as RectTransform;
            if (parentRect == null)
            {
                return Vector2.zero;
            }
            Rect p = parentRect.rect;
            return new Vector2((anchorMax.x - anchorMin.x) * p.width, (anchorMax.y - anchorMin.y) * p.height);
        }

        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta + AnchorSpan();
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 span = AnchorSpan();
            if (axis == Axis.Horizontal)
            {
                sizeDelta = new Vector2(size - span.x, sizeDelta.y);
            }
            else
            {
                sizeDelta = new Vector2(sizeDelta.x, size - span.y);
            }
        }
    }
}
