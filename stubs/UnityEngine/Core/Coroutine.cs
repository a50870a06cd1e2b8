// Stand-in for the Unity engine: coroutines and what they yield. Written from how the game's scripts call them.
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

    public class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSecondsRealtime(float time)
        {
            seconds = time;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool finished;
        private float resumeTime = float.MinValue;
        private float resumeRealtime = float.MinValue;
        private Coroutine awaited;
        private int yieldFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Wait(object yielded)
        {
            resumeTime = yielded is WaitForSeconds w ? Time.time + w.seconds : float.MinValue;
            resumeRealtime = yielded is WaitForSecondsRealtime r ? Time.unscaledTime + r.seconds : float.MinValue;
            awaited = yielded as Coroutine;
            yieldFrame = Time.frameCount;
        }

        internal bool Ready()
        {
            return Time.frameCount > yieldFrame && Time.time >= resumeTime && Time.unscaledTime >= resumeRealtime && (awaited == null || awaited.finished);
        }
    }
}
