// Stand-in for Unity's MonoBehaviour: coroutines, Invoke and the yield instructions, run by
// EngineHost's frame loop in Unity's order.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            EngineHost.coroutines.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this) routine.done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in EngineHost.coroutines)
                if (c.owner == this) c.done = true;
        }

        public void Invoke(string methodName, float time) =>
            EngineHost.invokes.Add(new EngineHost.PendingInvoke { owner = this, method = methodName, time = Time.timeAsDouble + time });

        public void CancelInvoke() => EngineHost.invokes.RemoveAll(i => i.owner == this);
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly double until;
        public WaitForSecondsRealtime(float time) { until = EngineHost.unscaledTime + time; }
        public override bool keepWaiting => EngineHost.unscaledTime < until;
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        private object waitingFor;
        private int yieldFrame;
        private double resumeTime;
        private bool atEndOfFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        /// <summary>Whether the coroutine may go on now, in the normal phase or at the end of the frame.</summary>
        internal bool Ready(bool endOfFrame)
        {
            if (done || atEndOfFrame != endOfFrame) return false;
            if (endOfFrame) return EngineHost.frameCount >= yieldFrame;
            // A coroutine waiting on another goes on in the pass where that one ends.
            if (waitingFor is Coroutine c) return c.done;
            if (EngineHost.frameCount <= yieldFrame) return false;
            switch (waitingFor)
            {
                case WaitForSeconds _: return Time.timeAsDouble >= resumeTime;
                case AsyncOperation op: return op.isDone;
                case CustomYieldInstruction y: return !y.keepWaiting;
                default: return true;
            }
        }

        internal void Advance()
        {
            while (!done)
            {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext())
                {
                    stack.Pop();
                    if (stack.Count == 0) done = true;
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    stack.Push(nested);
                    continue;
                }
                waitingFor = current;
                atEndOfFrame = current is WaitForEndOfFrame;
                // An end-of-frame wait resumes at the end of this frame when one is running, else of the next.
                yieldFrame = atEndOfFrame && !(EngineHost.inStep && !EngineHost.inEndOfFrame) ? EngineHost.frameCount + 1 : EngineHost.frameCount;
                if (current is WaitForSeconds w) resumeTime = Time.timeAsDouble + w.seconds;
                return;
            }
        }
    }
}
