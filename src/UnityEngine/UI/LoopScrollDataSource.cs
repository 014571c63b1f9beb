/*
 * Ways to fill a cell when it is shown for an index: the singleton sends the index itself as a
 * ScrollCellIndex message, and the array source sends the element at that index as
 * ScrollCellContent.
 */
using UnityEngine;

namespace UnityEngine.UI
{
    public abstract class LoopScrollDataSource
    {
        public abstract void ProvideData(Transform transform, int idx);
    }

    /// <summary>
    /// Sends data with a "ScrollCellIndex" int message
    /// </summary>
    public class LoopScrollSendIndexSource : LoopScrollDataSource
    {
        private LoopScrollSendIndexSource() { }
        /// <summary>
        /// The private constructor and static Instance keep one shared sender, which holds no
        /// state.
        /// </summary>
        public static readonly LoopScrollSendIndexSource Instance = new LoopScrollSendIndexSource();

        public override void ProvideData(Transform transform, int idx)
        {
            transform.SendMessage("ScrollCellIndex", idx);
        }
    }

    public class LoopScrollArraySource<T> : LoopScrollDataSource
    {
        private T[] objectsToFill;
        public LoopScrollArraySource(T[] objectsToFill)
        {
            this.objectsToFill = objectsToFill;
        }

        public override void ProvideData(Transform transform, int idx)
        {
            // The index must lie inside the array, and SendMessage with default options logs an
            // error when nothing on the cell handles ScrollCellContent.
            transform.SendMessage("ScrollCellContent", objectsToFill[idx]);
        }
    }
}
