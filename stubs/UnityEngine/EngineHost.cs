// Stand-in for the Unity engine's player loop (UnityEngine): the host side that the example and
// the tests drive. It keeps every live object, builds registered scenes, and runs each frame in
// the engine's order: Start for new behaviours, the FixedUpdate steps (with their
// WaitForFixedUpdate coroutines), Update, coroutines, animation events, LateUpdate, the Updated
// event, then that frame's destroys and scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal const string DontDestroyScene = "DontDestroyOnLoad";
        const double Epsilon = 1e-6;
        const int AwakeCall = 0, StartCall = 1, FixedUpdateCall = 2, UpdateCall = 3, LateUpdateCall = 4;
        /// <summary>
        /// The host looks up and calls only these five messages; OnEnable, OnDisable and OnDestroy,
        /// which Unity also sends, are never called by this host.
        /// </summary>
        static readonly string[] callbackNames = { "Awake", "Start", "FixedUpdate", "Update", "LateUpdate" };

        /// <summary>Raised once per frame, after LateUpdate.</summary>
        public static event Action Updated;
        /// <summary>Raised at the end of Reset.</summary>
        public static event Action Resetting;
        /// <summary>Set by Application.Quit.</summary>
        public static bool quitRequested;
        /// <summary>Every address Application.OpenURL was given.</summary>
        public static readonly List<string> openedUrls = new List<string>();
        /// <summary>How many times Handheld.Vibrate ran.</summary>
        public static int vibrations;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<BoxCollider> colliders = new List<BoxCollider>();
        internal static readonly List<string> loadedScenes = new List<string>();
        /// <summary>Assets made by the scene build under way.</summary>
        internal static readonly List<ScriptableObject> builtAssets = new List<ScriptableObject>();
        internal static string activeScene = "";
        internal static bool inFixedStep;
        internal static bool pointerOverUI;

        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, double>> destroyQueue = new List<KeyValuePair<Object, double>>();
        static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        static readonly List<Action> sceneOps = new List<Action>();
        static readonly List<AnimationEventCall> animationEvents = new List<AnimationEventCall>();
        static readonly Dictionary<Type, MethodInfo[]> callbackCache = new Dictionary<Type, MethodInfo[]>();
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> methodCache = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
        static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> queuedDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> releaseAfterFrame = new HashSet<KeyCode>();
        static string buildingScene;
        static long frame;
        static long fixedStep;
        static double fixedAccumulator;
        static bool destroyedSome;

        struct AnimationEventCall
        {
            public Animator animator;
            public string name;
            public string method;
            public float delay;
            public bool repeat;
            public double at;
        }

        internal static bool building => buildingScene != null;
        internal static string SceneForNewObject => buildingScene ?? activeScene;

        // Host API

        /// <summary>build() creates the scene's objects; no callback runs during it.</summary>
        public static void RegisterScene(string name, Action build)
        {
            sceneBuilders[name] = build;
        }

        /// <summary>Resets the clock, builds the scene now and makes it the active one.</summary>
        public static void LoadFirstScene(string name)
        {
            if (!sceneBuilders.ContainsKey(name))
            {
                throw new ArgumentException("No scene named '" + name + "' is registered.");
            }
            ResetClock();
            activeScene = name;
            BuildScene(name);
        }

        /// <summary>Runs frames until that much unscaled time has passed, or the game quits.</summary>
        public static void Run(float seconds)
        {
            double end = Time.realNow + seconds;
            while (Time.realNow < end - Epsilon && !quitRequested)
            {
                Step();
            }
        }

        /// <summary>Holds or releases a key (KeyCode.Mouse0 is mouse button 0); a new hold is "down" for one frame.</summary>
        public static void SetKey(KeyCode key, bool held)
        {
            releaseAfterFrame.Remove(key);
            if (!held)
            {
                keysHeld.Remove(key);
            }
            else if (keysHeld.Add(key))
            {
                queuedDown.Add(key);
            }
        }

        /// <summary>Down and held for the next frame only.</summary>
        public static void Press(KeyCode key)
        {
            keysHeld.Add(key);
            queuedDown.Add(key);
            releaseAfterFrame.Add(key);
        }

        /// <summary>Back to empty: no objects, scenes, input or time; settings to their defaults.</summary>
        public static void Reset()
        {
            foreach (GameObject g in objects.ToArray())
            {
                if (!g.destroyed)
                {
                    DestroyTree(g);
                }
            }
            objects.Clear();
            behaviours.Clear();
            colliders.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            sceneBuilders.Clear();
            sceneOps.Clear();
            loadedScenes.Clear();
            animationEvents.Clear();
            activeScene = "";
            buildingScene = null;
            ResetClock();
            Application.targetFrameRate = -1;
            keysHeld.Clear();
            keysDown.Clear();
            queuedDown.Clear();
            releaseAfterFrame.Clear();
            pointerOverUI = false;
            quitRequested = false;
            openedUrls.Clear();
            vibrations = 0;
            PlayerPrefs.DropCache();
            Random.InitState(0);
            Resetting?.Invoke();
        }

        /// <summary>One frame of 1/Application.targetFrameRate seconds (1/60 while unset).</summary>
        public static void Step()
        {
            frame++;
            // Every frame advances unscaled time by exactly this step, whereas Unity measures the
            // real time between frames, which can be longer or shorter than the target.
            float dt = Application.targetFrameRate > 0 ? 1f / Application.targetFrameRate : 1f / 60f;
            Time.unscaledDelta = dt;
            Time.frameDelta = dt * Time.timeScale;
            Time.now += Time.frameDelta;
            Time.realNow += dt;
            keysDown.Clear();
            keysDown.UnionWith(queuedDown);
            queuedDown.Clear();

            StartNewBehaviours();
            fixedAccumulator += Time.frameDelta;
            // Unity caps a frame with Time.maximumDeltaTime, but there is no such cap here: with a
            // large timeScale, one frame runs as many fixed steps as its scaled time holds.
            while (fixedAccumulator >= Time.fixedDeltaTime - Epsilon)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                fixedStep++;
                inFixedStep = true;
                Call(FixedUpdateCall);
                ResumeCoroutines(true);
                inFixedStep = false;
            }
            Call(UpdateCall);
            ResumeCoroutines(false);
            SendAnimationEvents();
            Call(LateUpdateCall);
            if (Updated != null)
            {
                foreach (Action handler in Updated.GetInvocationList())
                {
                    Invoke(handler);
                }
            }
            ProcessDestroys();
            Action[] ops = sceneOps.ToArray();
            sceneOps.Clear();
            foreach (Action op in ops)
            {
                op();
            }

            foreach (KeyCode key in releaseAfterFrame)
            {
                keysHeld.Remove(key);
            }
            releaseAfterFrame.Clear();
            coroutines.RemoveAll(c => c.done);
            if (destroyedSome)
            {
                destroyedSome = false;
                objects.RemoveAll(g => g.destroyed);
                behaviours.RemoveAll(b => b.destroyed);
                colliders.RemoveAll(c => c.destroyed);
            }
        }

        // Input

        internal static bool KeyHeld(KeyCode key) => keysHeld.Contains(key);
        internal static bool KeyDown(KeyCode key) => keysDown.Contains(key);

        // Objects and life cycle

        static void ResetClock()
        {
            Time.now = 0;
            Time.realNow = 0;
            Time.frameDelta = 0f;
            Time.unscaledDelta = 0f;
            Time.timeScale = 1f;
            fixedAccumulator = 0;
        }

        internal static void Register(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                Type type = mb.GetType();
                if (!callbackCache.TryGetValue(type, out MethodInfo[] methods))
                {
                    methods = new MethodInfo[callbackNames.Length];
                    for (int i = 0; i < methods.Length; i++)
                    {
                        methods[i] = FindMethod(type, callbackNames[i]);
                    }
                    callbackCache[type] = methods;
                }
                mb.callbacks = new Action[methods.Length];
                for (int i = 0; i < methods.Length; i++)
                {
                    mb.callbacks[i] = Bind(mb, methods[i]);
                }
                behaviours.Add(mb);
            }
            else if (c is BoxCollider box)
            {
                colliders.Add(box);
            }
        }

        /// <summary>The most derived parameterless instance method of that name, private ones too.</summary>
        internal static MethodInfo FindMethod(Type type, string name)
        {
            KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
            if (methodCache.TryGetValue(key, out MethodInfo found))
            {
                return found;
            }
            const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
            }
            return methodCache[key] = found;
        }

        static Action Bind(object target, MethodInfo method)
        {
            if (method == null)
            {
                return null;
            }
            if (method.ReturnType == typeof(void))
            {
                return (Action)method.CreateDelegate(typeof(Action), target);
            }
            // A callback that returns a value is invoked and its result dropped. An IEnumerator
            // Start therefore only builds its iterator and none of its body runs, whereas Unity
            // runs such a Start as a coroutine.
            return () => method.Invoke(target, null);
        }

        static void Invoke(Action action)
        {
            try
            {
                action();
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void Awake(MonoBehaviour b)
        {
            if (b.awoken)
            {
                return;
            }
            b.awoken = true;
            if (b.callbacks[AwakeCall] != null)
            {
                Invoke(b.callbacks[AwakeCall]);
            }
        }

        /// <summary>Awake for the object's behaviours that have not had it, while it stays active.</summary>
        internal static void AwakeObject(GameObject g)
        {
            if (building)
            {
                return;
            }
            foreach (Component c in g.components.ToArray())
            {
                if (g.destroyed || !g.hierActive)
                {
                    return;
                }
                if (c is MonoBehaviour mb && !mb.destroyed)
                {
                    Awake(mb);
                }
            }
        }

        static void StartNewBehaviours()
        {
            for (int i = 0; i < behaviours.Count; i++)
            {
                MonoBehaviour b = behaviours[i];
                if (b.started || !b.awoken || b.destroyed || !b.enabled || !b.go.hierActive)
                {
                    continue;
                }
                b.started = true;
                if (b.callbacks[StartCall] != null)
                {
                    Invoke(b.callbacks[StartCall]);
                }
            }
        }

        static void Call(int which)
        {
            int count = behaviours.Count;
            for (int i = 0; i < count; i++)
            {
                MonoBehaviour b = behaviours[i];
                Action callback = b.callbacks[which];
                if (callback != null && b.started && !b.destroyed && b.enabled && b.go.hierActive)
                {
                    Invoke(callback);
                }
            }
        }

        internal static T[] FindAll<T>(bool includeInactive) where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject g in objects)
            {
                if (g.destroyed || (!includeInactive && !g.hierActive))
                {
                    continue;
                }
                if (g is T self)
                {
                    found.Add(self);
                }
                g.AddComponentsTo(found);
            }
            return found.ToArray();
        }

        // Destroying

        internal static void QueueDestroy(Object obj, float delay)
        {
            destroyQueue.Add(new KeyValuePair<Object, double>(obj, Time.now + delay));
        }

        static void ProcessDestroys()
        {
            for (int i = 0; i < destroyQueue.Count; i++)
            {
                KeyValuePair<Object, double> entry = destroyQueue[i];
                if (entry.Value <= Time.now + Epsilon)
                {
                    destroyQueue.RemoveAt(i--);
                    if (entry.Key)
                    {
                        DestroyNow(entry.Key);
                    }
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject g:
                    g.transform.parentT?.children.Remove(g.transform);
                    DestroyTree(g);
                    break;
                case Transform t:
                    Debug.LogError("Can't destroy Transform component of '" + t.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                    return;
                case Component c:
                    c.go.components.Remove(c);
                    KillComponent(c);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
            destroyedSome = true;
        }

        static void DestroyTree(GameObject g)
        {
            foreach (Transform child in g.transform.children)
            {
                DestroyTree(child.go);
            }
            foreach (Component c in g.components)
            {
                KillComponent(c);
            }
            g.destroyed = true;
        }

        static void KillComponent(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb);
            }
        }

        // Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!owner.go.hierActive)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            owner.runningCoroutines++;
            Advance(c);
            return c;
        }

        internal static void StopCoroutine(Coroutine c)
        {
            if (!c.done)
            {
                End(c, false);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            for (int i = 0; owner.runningCoroutines > 0 && i < coroutines.Count; i++)
            {
                Coroutine c = coroutines[i];
                if (!c.done && ReferenceEquals(c.owner, owner))
                {
                    End(c, false);
                }
            }
        }

        /// <summary>Runs the routine to its next yield and notes what it waits for.</summary>
        static void Advance(Coroutine c)
        {
            while (true)
            {
                bool more;
                try
                {
                    more = c.routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                }
                if (c.done)
                {
                    return;
                }
                if (!more)
                {
                    End(c, true);
                    return;
                }
                object wait = c.routine.Current;
                c.wait = wait;
                c.frame = frame;
                switch (wait)
                {
                    case WaitForSeconds w:
                        c.resumeAt = Time.now + w.seconds;
                        break;
                    case WaitForSecondsRealtime w:
                        c.resumeAt = Time.realNow + w.seconds;
                        break;
                    case WaitForFixedUpdate _:
                        c.resumeAt = fixedStep;
                        break;
                    case Coroutine inner when inner.finished:
                        continue;
                }
                return;
            }
        }

        /// <summary>A routine that ran to its end lets the routines waiting on it go on at once.</summary>
        static void End(Coroutine c, bool finished)
        {
            c.done = true;
            c.finished = finished;
            c.owner.runningCoroutines--;
            if (!finished)
            {
                return;
            }
            for (int i = 0; i < coroutines.Count; i++)
            {
                Coroutine waiting = coroutines[i];
                if (!waiting.done && ReferenceEquals(waiting.wait, c))
                {
                    Advance(waiting);
                }
            }
        }

        static void ResumeCoroutines(bool afterFixedStep)
        {
            int count = coroutines.Count;
            for (int i = 0; i < count; i++)
            {
                Coroutine c = coroutines[i];
                if (c.done)
                {
                    continue;
                }
                bool ready;
                if (afterFixedStep)
                {
                    ready = c.wait is WaitForFixedUpdate && c.resumeAt < fixedStep;
                }
                else if (c.frame == frame)
                {
                    ready = false;
                }
                else
                {
                    switch (c.wait)
                    {
                        case WaitForSeconds _:
                            ready = Time.now >= c.resumeAt - Epsilon;
                            break;
                        case WaitForSecondsRealtime _:
                            ready = Time.realNow >= c.resumeAt - Epsilon;
                            break;
                        case WaitForFixedUpdate _:
                            ready = false;
                            break;
                        case Coroutine inner:
                            ready = inner.finished;
                            break;
                        case AsyncOperation op:
                            ready = op.isDone;
                            break;
                        default:
                            ready = true;
                            break;
                    }
                }
                if (ready)
                {
                    Advance(c);
                }
            }
        }

        // Animation events

        /// <summary>A repeating event restarts its round instead of running twice.</summary>
        internal static void ScheduleAnimationEvent(Animator animator, string name, string method, float delay, bool repeat)
        {
            if (repeat)
            {
                animationEvents.RemoveAll(e => e.repeat && ReferenceEquals(e.animator, animator) && e.name == name && e.method == method);
            }
            animationEvents.Add(new AnimationEventCall { animator = animator, name = name, method = method, delay = delay, repeat = repeat, at = Time.now + delay });
        }

        /// <summary>
        /// Sends each due event to every script on the animator's object that has the method; a
        /// repeating one comes round again while its bool is on.
        /// </summary>
        static void SendAnimationEvents()
        {
            List<AnimationEventCall> due = animationEvents.FindAll(e => e.at <= Time.now + Epsilon);
            animationEvents.RemoveAll(e => e.at <= Time.now + Epsilon);
            foreach (AnimationEventCall e in due)
            {
                if (e.repeat && e.animator && e.delay > 0f && e.animator.GetBool(e.name))
                {
                    AnimationEventCall next = e;
                    next.at = e.at + e.delay;
                    animationEvents.Add(next);
                }
                if (!e.animator || !e.animator.enabled || !e.animator.go.hierActive || (e.repeat && !e.animator.GetBool(e.name)))
                {
                    continue;
                }
                bool received = false;
                foreach (Component c in e.animator.go.components.ToArray())
                {
                    MethodInfo method = c is MonoBehaviour && !c.destroyed ? FindMethod(c.GetType(), e.method) : null;
                    if (method != null)
                    {
                        received = true;
                        Invoke(() => method.Invoke(c, null));
                    }
                }
                if (!received)
                {
                    Debug.LogError("AnimationEvent '" + e.method + "' on '" + e.animator.name + "' has no receiver!");
                }
            }
        }

        // Scenes

        /// <summary>
        /// Builds the scene as if loaded from its file: missing serialized values of what the build
        /// made are filled in (Serializer.FillNulls), then Awake runs in creation order.
        /// </summary>
        static void BuildScene(string name)
        {
            int firstObject = objects.Count;
            builtAssets.Clear();
            buildingScene = name;
            try
            {
                sceneBuilders[name]();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                buildingScene = null;
            }
            for (int i = firstObject; i < objects.Count; i++)
            {
                foreach (Component c in objects[i].components)
                {
                    Serializer.FillNulls(c);
                }
            }
            foreach (ScriptableObject asset in builtAssets)
            {
                Serializer.FillNulls(asset);
            }
            builtAssets.Clear();
            if (!loadedScenes.Contains(name))
            {
                loadedScenes.Add(name);
            }
            for (int i = 0; i < behaviours.Count; i++)
            {
                MonoBehaviour b = behaviours[i];
                if (!b.destroyed && b.go.hierActive)
                {
                    Awake(b);
                }
            }
        }

        /// <summary>Queues the load for the end of the frame; null (and an error) for a scene nobody registered.</summary>
        internal static AsyncOperation LoadScene(string name, SceneManagement.LoadSceneMode mode)
        {
            if (!sceneBuilders.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered.");
                return null;
            }
            AsyncOperation op = new AsyncOperation();
            sceneOps.Add(() =>
            {
                if (mode == SceneManagement.LoadSceneMode.Single)
                {
                    foreach (GameObject root in Roots(null))
                    {
                        if (root.sceneName != DontDestroyScene)
                        {
                            DestroyNow(root);
                        }
                    }
                    loadedScenes.Clear();
                    activeScene = name;
                }
                BuildScene(name);
                op.isDone = true;
            });
            return op;
        }

        internal static AsyncOperation UnloadScene(string name)
        {
            AsyncOperation op = new AsyncOperation();
            // Unity returns null for a scene that is not loaded, but this queues the unload for
            // any name, and its operation always completes.
            sceneOps.Add(() =>
            {
                foreach (GameObject root in Roots(name))
                {
                    DestroyNow(root);
                }
                loadedScenes.Remove(name);
                if (activeScene == name)
                {
                    activeScene = loadedScenes.Count > 0 ? loadedScenes[0] : "";
                }
                op.isDone = true;
            });
            return op;
        }

        /// <summary>The live root objects of that scene (of every scene for null), in creation order.</summary>
        internal static List<GameObject> Roots(string scene)
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject g in objects)
            {
                if (!g.destroyed && g.transform.parentT == null && (scene == null || g.sceneName == scene))
                {
                    roots.Add(g);
                }
            }
            return roots;
        }
    }
}
