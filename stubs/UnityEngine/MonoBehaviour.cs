// Stand-in for the Unity engine's Behaviour, MonoBehaviour, Coroutine and the yield instructions
// (UnityEngine). The callbacks (Awake, Start, FixedUpdate, Update, LateUpdate) are found by name
// and run by EngineHost; coroutines are stepped there too.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        /// <summary>A disabled behaviour gets no Start, FixedUpdate, Update or LateUpdate.</summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal int runningCoroutines;
        /// <summary>Awake, Start, FixedUpdate, Update, LateUpdate; null where the script has none.</summary>
        internal Action[] callbacks;

        /// <summary>Runs the routine to its first yield now; it then resumes as its yields say.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return EngineHost.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                EngineHost.StopCoroutine(routine);
            }
        }

        public void StopAllCoroutines()
        {
            EngineHost.StopCoroutines(this);
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        /// <summary>What the routine last yielded.</summary>
        internal object wait;
        /// <summary>When a wait for seconds ends, or the fixed step a WaitForFixedUpdate was yielded in.</summary>
        internal double resumeAt;
        internal long frame;
        internal bool done;
        /// <summary>Ran to its end, as opposed to stopped; only then do routines yielding it go on.</summary>
        internal bool finished;

        internal Coroutine()
        {
        }
    }

    /// <summary>Resumes after that many seconds of scaled time.</summary>
    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>Resumes after that many seconds of unscaled time.</summary>
    public sealed class WaitForSecondsRealtime
    {
        internal readonly float seconds;

        public WaitForSecondsRealtime(float time)
        {
            seconds = time;
        }
    }

    /// <summary>Resumes after the next fixed step.</summary>
    public sealed class WaitForFixedUpdate
    {
    }
}
