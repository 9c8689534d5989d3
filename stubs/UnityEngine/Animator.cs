// Stand-in for the Unity engine's Animator (UnityEngine): it keeps its bools and moves nothing, as
// there are no clips (nor blends for the float parameters). The scene attaches clip events with
// AddEvent (stand-in only): setting that trigger, playing or cross-fading to that state, or turning
// that bool on sends the method after the delay to the scripts on the animator's object; a
// repeating one is sent again every delay seconds while that bool stays on. firedTriggers
// (stand-in only) lists every trigger set, in order.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [Serializable]
        sealed class ClipEvent
        {
            public string name;
            public string method;
            public float delay;
            public bool repeat;
        }

        public float speed = 1f;
        public readonly List<string> firedTriggers = new List<string>();

        // Part of the controller, so copies made by Instantiate keep them.
        [SerializeField] List<ClipEvent> clipEvents = new List<ClipEvent>();
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        /// <summary>
        /// Stand-in only: the clip event a trigger, state or bool sends, delay seconds of scaled time
        /// later; with repeat, again every delay seconds while the bool of that name is on.
        /// </summary>
        public void AddEvent(string name, string method, float delay, bool repeat = false)
        {
            clipEvents.Add(new ClipEvent { name = name, method = method, delay = delay, repeat = repeat });
        }

        public void SetTrigger(string name)
        {
            firedTriggers.Add(name);
            Fire(name);
        }

        public void SetBool(string name, bool value)
        {
            bool was = GetBool(name);
            bools[name] = value;
            if (value && !was)
            {
                Fire(name);
            }
        }

        public bool GetBool(string name)
        {
            return bools.TryGetValue(name, out bool value) && value;
        }

        public void SetFloat(string name, float value)
        {
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Fire(stateName);
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Fire(stateName);
        }

        /// <summary>Back to the controller's defaults: the parameters are cleared.</summary>
        public void Rebind()
        {
            bools.Clear();
        }

        /// <summary>A disabled or inactive animator plays nothing, so it sends no events.</summary>
        void Fire(string name)
        {
            if (!enabled || !gameObject.activeInHierarchy)
            {
                return;
            }
            foreach (ClipEvent e in clipEvents)
            {
                if (e.name == name)
                {
                    EngineHost.ScheduleAnimationEvent(this, e.name, e.method, e.delay, e.repeat);
                }
            }
        }
    }
}
