// A stand-in for the Unity engine: coroutines and the values they yield (WaitForSeconds,
// WaitForEndOfFrame, a nested Coroutine; a WWW or null are handled by the frame loop as well).
using System.Collections;

namespace UnityEngine
{
    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame
    {
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal object current;
        internal int yieldFrame;
        internal int yieldPhase;
        internal float resumeTime;
        internal bool done;
        internal Coroutine waiter;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }
    }
}
