// Stand-in for Unity's coroutines (engine stand-in): Coroutine, YieldInstruction, WaitForSeconds, WaitForEndOfFrame.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase { Now, Frame, EndOfFrame }

        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;

        object waitingOn;
        float resumeTime;
        int yieldedFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        bool Ready(Phase phase)
        {
            if (waitingOn == null)
                return phase == Phase.Now || (phase == Phase.Frame && Time.frameCount > yieldedFrame);
            if (waitingOn is WaitForSeconds)
                return phase == Phase.Frame && Time.time >= resumeTime && Time.frameCount > yieldedFrame;
            if (waitingOn is WaitForEndOfFrame)
                return phase == Phase.EndOfFrame;
            if (waitingOn is Coroutine)
                return phase == Phase.Frame && ((Coroutine)waitingOn).done;
            // Any other yielded object resumes at the next frame step here, whereas Unity waits
            // for what it stands for, such as an AsyncOperation until that operation completes.
            return phase == Phase.Frame;
        }

        internal void Step(Phase phase)
        {
            if (done)
                return;
            if (phase != Phase.Now && !Ready(phase))
                return;
            waitingOn = null;
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                    Finish();
                    return;
                }
                if (done)
                    return;
                if (!more)
                {
                    stack.Pop();
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator)
                {
                    stack.Push((IEnumerator)current);
                    continue;
                }
                waitingOn = current;
                yieldedFrame = Time.frameCount;
                if (current is WaitForSeconds)
                    resumeTime = Time.time + ((WaitForSeconds)current).seconds;
                return;
            }
            Finish();
        }

        void Finish()
        {
            done = true;
            owner.coroutines.Remove(this);
        }
    }
}
