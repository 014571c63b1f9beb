// Stand-in for the LoopScrollRect base of the loop list: a small working replacement. Cells are made
// from the prefab for indexes the data source fills, laid out one after another in the content, and
// filled through the data source, and kept only near the viewport: each frame the subclass's UpdateItems adds and removes them at the
// ends as the content moves. One cell per item (no multi-row grids); no dragging or inertia.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public abstract class LoopScrollRect : MonoBehaviour
    {
        public GameObject prefab;
        public int totalCount;
        /// <summary>A LoopScrollDataSource; held as object since that type lives in the game's code, built on this.</summary>
        public object dataSource;
        public RectTransform content;
        public RectTransform viewport;
        /// <summary>How far past the view a cell may be before it is removed; grows to 1.5 cells.</summary>
        public float threshold = 0f;

        protected int directionSign;
        protected float contentSpacing;
        protected GridLayoutGroup m_GridLayout;

        private int itemTypeStart, itemTypeEnd;
        private readonly List<RectTransform> cells = new List<RectTransform>();

        protected abstract float GetSize(RectTransform item);
        protected abstract float GetDimension(Vector2 vector);
        protected abstract Vector2 GetVector(float value);
        protected abstract bool UpdateItems(Bounds viewBounds, Bounds contentBounds);

        protected virtual void Awake()
        {
            m_GridLayout = content.GetComponent<GridLayoutGroup>();
            if (m_GridLayout != null) contentSpacing = GetDimension(m_GridLayout.spacing);
        }

        /// <summary>Drops every cell and fills the view again from the cell at offset.</summary>
        public void RefillCells(int offset = 0)
        {
            foreach (RectTransform cell in cells) DestroyImmediate(cell.gameObject);
            cells.Clear();
            itemTypeStart = itemTypeEnd = offset;
            content.anchoredPosition = Vector2.zero;
            UpdateCells();
        }

        private void LateUpdate() => UpdateCells();

        private void UpdateCells()
        {
            for (int pass = 0; pass < 100 && UpdateItems(ViewBounds(), ContentBounds()); pass++) { }
        }

        private Bounds ViewBounds()
        {
            float size = GetDimension((viewport != null ? viewport : (RectTransform)transform).rect.size);
            return Span(0f, size);
        }

        private Bounds ContentBounds()
        {
            float start = -GetDimension(GetVector(GetDimension(content.anchoredPosition))) * directionSign;
            float length = 0f;
            foreach (RectTransform cell in cells) length += GetSize(cell);
            return Span(start, start + length);
        }

        private Bounds Span(float from, float to)
        {
            Vector2 a = GetVector(-from), b = GetVector(-to);
            var bounds = new Bounds(a, Vector3.zero);
            bounds.Encapsulate(b);
            return bounds;
        }

        protected float NewItemAtStart()
        {
            if (itemTypeStart <= 0) return 0f;
            RectTransform cell = NewCell(--itemTypeStart, 0);
            float size = GetSize(cell);
            content.anchoredPosition += GetVector(size) * directionSign;
            Layout();
            return size;
        }

        protected float NewItemAtEnd()
        {
            if (itemTypeEnd >= totalCount) return 0f;
            RectTransform cell = NewCell(itemTypeEnd++, cells.Count);
            Layout();
            return GetSize(cell);
        }

        protected float DeleteItemAtStart()
        {
            if (cells.Count == 0) return 0f;
            float size = RemoveCell(0);
            itemTypeStart++;
            content.anchoredPosition -= GetVector(size) * directionSign;
            Layout();
            return size;
        }

        protected float DeleteItemAtEnd()
        {
            if (cells.Count == 0) return 0f;
            float size = RemoveCell(cells.Count - 1);
            itemTypeEnd--;
            return size;
        }

        private RectTransform NewCell(int index, int position)
        {
            var cell = (RectTransform)Instantiate(prefab, content, false).transform;
            cells.Insert(position, cell);
            cell.SetSiblingIndex(position);
            dataSource?.GetType().GetMethod("ProvideData").Invoke(dataSource, new object[] { cell, index });
            threshold = Mathf.Max(threshold, GetSize(cell) * 1.5f);
            return cell;
        }

        private float RemoveCell(int position)
        {
            RectTransform cell = cells[position];
            float size = GetSize(cell);
            cells.RemoveAt(position);
            DestroyImmediate(cell.gameObject);
            return size;
        }

        /// <summary>Places the cells one after another from the content's start.</summary>
        private void Layout()
        {
            float at = 0f;
            foreach (RectTransform cell in cells)
            {
                cell.anchoredPosition = -GetVector(at);
                at += GetSize(cell);
            }
        }
    }
}
