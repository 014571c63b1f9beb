/*
 * Horizontal form of LoopScrollRect: it measures items along x and, from the view and content
 * bounds, adds or removes items at each end so cells exist only for a band around the view. An
 * item's size is the grid cell width when the content has a GridLayoutGroup, otherwise its
 * preferred width, plus spacing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [AddComponentMenu("UI/Loop Horizontal Scroll Rect", 50)]
    [DisallowMultipleComponent]
    public class LoopHorizontalScrollRect : LoopScrollRect
    {
        protected override float GetSize(RectTransform item)
        {
            float size = contentSpacing;
            if (m_GridLayout != null)
                size += m_GridLayout.cellSize.x;
            else
            {
                size += LayoutUtility.GetPreferredWidth(item);
            }
            return size;
        }

        protected override float GetDimension(Vector2 vector)
        {
            return vector.x;
        }

        protected override Vector2 GetVector(float value)
        {
            // The value is negated on x, so a positive value maps to a move toward negative x.
            return new Vector2(-value, 0);
        }

        protected override void Awake()
        {
            base.Awake();

            directionSign = +1;

            GridLayoutGroup layout = content.GetComponent<GridLayoutGroup>();
            // Only a fixed row count fits horizontal scrolling; any other constraint logs an error
            // and setup carries on.
            if (layout != null && layout.constraint != GridLayoutGroup.Constraint.FixedRowCount)
            {
                Debug.LogError("[LoopHorizontalScrollRect] unsupported GridLayoutGroup constraint");
            }
        }

        /// <summary>
        /// Returns true when any item was added or removed. Each side adds items while the view
        /// reaches past the content, and removes items only once the content overshoots the view by
        /// more than threshold, so an overshoot between zero and threshold causes no change. A size
        /// of zero from an add or delete stops that side's loop.
        /// </summary>
        protected override bool UpdateItems(Bounds viewBounds, Bounds contentBounds)
        {
            bool changed = false;
            // special case: currently showing end of content
            if (viewBounds.max.x > contentBounds.max.x)
            {
                // add one item backwards
                float size = NewItemAtEnd();
                float totalSize = size;
                // Example: view max 500, content max 380, items 100 wide; the first add makes 480,
                // the loop adds one more to 580 and stops since 500 is not above 580.
                while (size > 0 && viewBounds.max.x > contentBounds.max.x + totalSize)
                {
                    size = NewItemAtEnd();
                    totalSize += size;
                }
                if (totalSize > 0)
                    changed = true;
            }
            else if (viewBounds.max.x < contentBounds.max.x - threshold)
            {
                float size = DeleteItemAtEnd();
                float totalSize = size;
                while (size > 0 && viewBounds.max.x < contentBounds.max.x - threshold - totalSize)
                {
                    size = DeleteItemAtEnd();
                    totalSize += size;
                }
                if (totalSize > 0)
                    changed = true;
            }

            // If we are to move Backward
            // Content top exceed the top boundary of view
            if (viewBounds.min.x < contentBounds.min.x)
            {
                float size = NewItemAtStart();
                float totalSize = size;
                while (size > 0 && viewBounds.min.x < contentBounds.min.x - totalSize)
                {
                    size = NewItemAtStart();
                    totalSize += size;
                }
                if (totalSize > 0)
                    changed = true;
            }
            // Resume
            else if (viewBounds.min.x > contentBounds.min.x + threshold)
            {
                float size = DeleteItemAtStart();
                float totalSize = size;
                while (size > 0 && viewBounds.min.x > contentBounds.min.x + threshold + totalSize)
                {
                    size = DeleteItemAtStart();
                    totalSize += size;
                }
                if (totalSize > 0)
                    changed = true;
            }
            return changed;
        }

    }
}
