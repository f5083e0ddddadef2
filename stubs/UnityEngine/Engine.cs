// Stand-in for the Unity engine's player loop, scene registry and message calls: not Unity.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.SceneManagement;

namespace StandIn
{
    /// <summary>The engine's state and its player loop; the player and the tests drive it.</summary>
    public static class Engine
    {
        private static readonly List<GameObject> roots = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<InvokeTimer> invokes = new List<InvokeTimer>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly List<KeyValuePair<float, Object>> delayedDestroys = new List<KeyValuePair<float, Object>>();
        private static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        private static readonly LoopContext context = new LoopContext();
        private static string pendingScene;
        private static int deferAwake;
        private static float fixedAccumulator;

        public static bool CreatingAssets { get; private set; }
        public static bool QuitRequested { get; private set; }
        public static string CurrentScene { get; private set; } = "";
        public static int Frame { get; private set; }
        public static float TimeNow { get; private set; }
        public static float DeltaTime { get; private set; }
        public static float RealDelta { get; private set; }
        /// <summary>Requests in flight; a simulated clock waits for them so that network looks instant.</summary>
        public static int PendingIO;
        public static bool SimulatedClock { get; set; }
        /// <summary>A scene was loaded and its behaviours have not had Start yet.</summary>
        public static bool StartsPending { get; private set; }
        /// <summary>Run in each physics step, after FixedUpdate.</summary>
        public static event Action PhysicsStep;
        /// <summary>Run once a frame after Update (tweens).</summary>
        public static event Action AfterUpdate;
        /// <summary>Clears the engine's state before a new run.</summary>
        public static event Action Resetting;

        public static void Reset()
        {
            Resetting?.Invoke();
            foreach (GameObject root in roots.ToList()) DestroyNow(root);
            roots.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear();
            destroyQueue.Clear(); delayedDestroys.Clear(); sceneBuilders.Clear();
            pendingScene = null; deferAwake = 0; fixedAccumulator = 0f; StartsPending = false;
            QuitRequested = false; CurrentScene = ""; Frame = 0; TimeNow = 0f; DeltaTime = 0f;
            PendingIO = 0;
            Time.timeScale = 1f;
            SceneManager.ClearListeners();
            Input.ResetAll();
            SynchronizationContext.SetSynchronizationContext(context);
            context.Thread = Thread.CurrentThread;
            while (context.Queue.TryDequeue(out _)) { }
        }

        public static void RegisterScene(string name, Action builder) { sceneBuilders[name] = builder; }

        /// <summary>Makes prefabs and other assets: objects made inside are in no scene.</summary>
        public static T Asset<T>(Func<T> make)
        {
            bool was = CreatingAssets;
            CreatingAssets = true;
            try { return make(); }
            finally { CreatingAssets = was; }
        }

        internal static void BeginDefer() { deferAwake++; }
        internal static void EndDefer() { deferAwake--; }

        // ---- registry ----
        internal static void RegisterObject(GameObject go) { roots.Add(go); }
        internal static void AddRoot(GameObject go) { if (!roots.Contains(go)) roots.Add(go); }
        internal static void RemoveRoot(GameObject go) { roots.Remove(go); }
        public static IEnumerable<GameObject> Roots() { return roots.Where(g => g.InScene).ToList(); }
        internal static IEnumerable<GameObject> SceneObjects(bool includeInactive)
        {
            return Roots().SelectMany(r => r.transform.SelfAndDescendants()).Select(t => t.gameObject)
                .Where(g => includeInactive || g.activeInHierarchy).ToList();
        }
        internal static IEnumerable<Component> SceneComponents(bool includeInactive)
        {
            return SceneObjects(includeInactive).SelectMany(g => g.components.Where(c => !c.destroyed)).ToList();
        }

        // ---- lifecycle ----
        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                behaviours.Add(mb);
                if (deferAwake == 0 && mb.gameObject.InScene && mb.gameObject.activeInHierarchy) Wake(mb);
            }
        }

        private static void Wake(MonoBehaviour mb)
        {
            if (mb.destroyed) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (mb.enabledFlag && !mb.onEnableDone && mb.gameObject.activeInHierarchy && !mb.destroyed)
            {
                mb.onEnableDone = true;
                Send(mb, "OnEnable");
            }
        }

        private static void Sleep(MonoBehaviour mb, bool stopCoroutines)
        {
            if (mb.onEnableDone)
            {
                mb.onEnableDone = false;
                Send(mb, "OnDisable");
            }
            if (stopCoroutines) StopAllCoroutines(mb);
        }

        internal static void EnteredScene(GameObject go)
        {
            if (deferAwake > 0 || !go.activeInHierarchy) return;
            WakeTree(go);
        }

        private static void WakeTree(GameObject go)
        {
            foreach (Transform t in go.transform.SelfAndDescendants())
            {
                if (!t.gameObject.activeInHierarchy) continue;
                foreach (MonoBehaviour mb in t.gameObject.components.OfType<MonoBehaviour>().ToList()) Wake(mb);
            }
        }

        internal static void HierarchyActiveChanged(GameObject go, bool active)
        {
            if (!go.InScene || deferAwake > 0) return;
            if (active) WakeTree(go);
            else
                foreach (Transform t in go.transform.SelfAndDescendants())
                    foreach (MonoBehaviour mb in t.gameObject.components.OfType<MonoBehaviour>().ToList()) Sleep(mb, true);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            b.OnEnabledChanged();
            if (!(b is MonoBehaviour mb) || !mb.gameObject.InScene || deferAwake > 0) return;
            if (mb.enabledFlag && mb.gameObject.activeInHierarchy) Wake(mb);
            else if (!mb.enabledFlag) Sleep(mb, false);
        }

        // ---- destroy ----
        internal static void QueueDestroy(Object obj)
        {
            if (obj.destroyQueued) return;
            obj.destroyQueued = true;
            destroyQueue.Add(obj);
        }
        internal static void DestroyLater(Object obj, float delay) { delayedDestroys.Add(new KeyValuePair<float, Object>(TimeNow + delay, obj)); }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform t in go.transform.SelfAndDescendants().Reverse())
                    foreach (Component c in t.gameObject.components.ToList()) DestroyComponent(c);
                foreach (Transform t in go.transform.SelfAndDescendants()) t.gameObject.destroyed = true;
                if (go.transform.parentField != null) go.transform.parentField.children.Remove(go.transform);
                roots.Remove(go);
            }
            else if (obj is Transform tr) DestroyNow(tr.gameObject);
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                Sleep(mb, true);
                CancelInvoke(mb, null);
                if (mb.awoken) Send(mb, "OnDestroy");
                behaviours.Remove(mb);
            }
            c.OnRemoved();
            c.destroyed = true;
        }

        // ---- scenes ----
        public static void LoadScene(string name) { pendingScene = name; }

        /// <summary>Loads a scene at once (the first scene of a run, or a test's).</summary>
        public static void LoadSceneNow(string name)
        {
            if (!sceneBuilders.TryGetValue(name, out Action builder))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.\nTo add a scene to the build settings use the menu File->Build Settings...");
                return;
            }
            foreach (GameObject root in Roots().Where(r => !r.dontDestroy).ToList()) DestroyNow(root);
            roots.RemoveAll(r => r.destroyed);
            CurrentScene = name;
            List<GameObject> before = Roots().ToList();
            deferAwake++;
            try { builder(); }
            finally { deferAwake--; }
            foreach (GameObject root in Roots().Except(before).ToList())
                if (root.activeInHierarchy) WakeTree(root);
            SceneManager.RaiseSceneLoaded(SceneManager.GetActiveScene(), LoadSceneMode.Single);
            StartsPending = true;
        }

        // ---- the loop ----
        /// <summary>Runs one frame of dt seconds.</summary>
        public static void Step(float dt)
        {
            WaitForIO();
            Frame++;
            DeltaTime = Mathf.Min(dt, Time.maximumDeltaTime) * Time.timeScale;
            TimeNow += DeltaTime;
            RealDelta = dt;
            Pump();
            foreach (MonoBehaviour mb in behaviours.ToList())
            {
                if (mb.started || !mb.awoken || !Live(mb)) continue;
                mb.started = true;
                object r = Send(mb, "Start");
                if (r is IEnumerator e) StartCoroutine(mb, e);
            }
            StartsPending = false;
            fixedAccumulator += DeltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                ForEachLive("FixedUpdate");
                PhysicsStep?.Invoke();
            }
            ForEachLive("Update");
            Pump();
            AfterUpdate?.Invoke();
            StepCoroutines();
            StepInvokes();
            ForEachLive("LateUpdate");
            GUI.BeginPass();
            ForEachLive("OnGUI");
            Input.EndFrame();
            EndOfFrame();
        }

        private static void EndOfFrame()
        {
            foreach (var d in delayedDestroys.Where(d => d.Key <= TimeNow).ToList())
            {
                delayedDestroys.Remove(d);
                QueueDestroy(d.Value);
            }
            while (destroyQueue.Count > 0)
            {
                List<Object> batch = destroyQueue.ToList();
                destroyQueue.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
            if (pendingScene != null)
            {
                string name = pendingScene;
                pendingScene = null;
                LoadSceneNow(name);
            }
        }

        public static void Quit()
        {
            if (QuitRequested) return;
            QuitRequested = true;
            foreach (MonoBehaviour mb in behaviours.ToList())
                if (mb.awoken && !mb.destroyed) Send(mb, "OnApplicationQuit");
            PlayerPrefs.Save();
        }

        private static bool Live(MonoBehaviour mb)
        {
            return !mb.destroyed && mb.enabledFlag && mb.gameObject.InScene && mb.gameObject.activeInHierarchy;
        }

        private static void ForEachLive(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToList())
                if (mb.started && Live(mb)) Send(mb, message);
        }

        /// <summary>Runs the continuations that async methods posted to the main thread.</summary>
        public static void Pump()
        {
            int n = context.Queue.Count;
            while (n-- > 0 && context.Queue.TryDequeue(out var item))
            {
                try { item.Key(item.Value); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        private static void WaitForIO()
        {
            if (!SimulatedClock) return;
            DateTime limit = DateTime.UtcNow.AddSeconds(20);
            while (Volatile.Read(ref PendingIO) > 0 && DateTime.UtcNow < limit) Thread.Sleep(1);
        }

        // ---- messages ----
        internal static object Send(MonoBehaviour mb, string message)
        {
            MethodInfo m = Messages.Find(mb.GetType(), message, null);
            return m == null ? null : Call(mb, m, null);
        }

        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return null;
        }

        /// <summary>Sends a message with one argument (OnTriggerEnter and the like) to every behaviour of an object.</summary>
        public static void SendToObject(GameObject go, string message, object arg)
        {
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
            {
                // Here OnCollision messages skip disabled behaviours. Unity sends collision events
                // to disabled MonoBehaviours as well, as it does trigger events.
                if (!mb.enabledFlag && message != "OnMouseDown" && !message.StartsWith("OnTrigger")) continue;
                MethodInfo m = Messages.Find(mb.GetType(), message, arg);
                if (m != null) Call(mb, m, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            Coroutine co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.gameObject.name + "' is inactive!");
                co.done = true;
                return co;
            }
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine co)
        {
            foreach (Coroutine c in coroutines.Where(c => c.owner == owner && c == co).ToList())
            {
                c.done = true;
                coroutines.Remove(c);
            }
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines.Where(c => c.owner == owner).ToList())
            {
                c.done = true;
                coroutines.Remove(c);
            }
        }

        private static void StepCoroutines()
        {
            foreach (Coroutine co in coroutines.ToList())
            {
                if (co.done) continue;
                if (co.owner.destroyed) { co.done = true; coroutines.Remove(co); continue; }
                if (co.lastFrame == Frame || Waiting(co)) continue;
                Advance(co);
            }
        }

        private static bool Waiting(Coroutine co)
        {
            switch (co.waitingOn)
            {
                case null: return false;
                case float until: return TimeNow < until;
                case Coroutine other: return !other.done;
                case AsyncOperation op: return !op.isDone;
                default: return false;
            }
        }

        private static void Advance(Coroutine co)
        {
            co.waitingOn = null;
            co.lastFrame = Frame;
            while (co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                    co.stack.Clear();
                    break;
                }
                if (co.done) return;
                if (!more) { co.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                if (y is WaitForSeconds w) co.waitingOn = TimeNow + w.seconds;
                else if (y is Coroutine || y is AsyncOperation) co.waitingOn = y;
                return;
            }
            co.done = true;
            coroutines.Remove(co);
        }

        // ---- Invoke ----
        private sealed class InvokeTimer
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Due;
            public float Repeat;
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat)
        {
            invokes.Add(new InvokeTimer { Owner = owner, Method = method, Due = TimeNow + delay, Repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour owner, string method) { invokes.RemoveAll(i => i.Owner == owner && (method == null || i.Method == method)); }
        internal static bool IsInvoking(MonoBehaviour owner, string method) { return invokes.Any(i => i.Owner == owner && i.Method == method); }

        private static void StepInvokes()
        {
            foreach (InvokeTimer timer in invokes.Where(i => i.Due <= TimeNow).OrderBy(i => i.Due).ToList())
            {
                if (timer.Repeat > 0f) timer.Due += timer.Repeat;
                else invokes.Remove(timer);
                if (timer.Owner.destroyed) { invokes.Remove(timer); continue; }
                if (!timer.Owner.gameObject.activeInHierarchy && timer.Repeat > 0f) continue;
                // A method name that the script does not declare is silently ignored here. Unity
                // logs an error when an invoked method can't be called.
                Send(timer.Owner, timer.Method);
            }
        }

        private sealed class LoopContext : SynchronizationContext
        {
            public readonly ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>> Queue = new ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>>();
            public Thread Thread;
            public override void Post(SendOrPostCallback d, object state) { Queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state)); }
            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == Thread) d(state);
                else Post(d, state);
            }
        }
    }

    /// <summary>Finds the message methods (Awake, Update, OnTriggerEnter...) that a script declares.</summary>
    public static class Messages
    {
        private static readonly ConcurrentDictionary<string, MethodInfo> cache = new ConcurrentDictionary<string, MethodInfo>();

        public static MethodInfo Find(Type type, string name, object arg)
        {
            string key = type.FullName + "." + name + "/" + (arg == null ? "" : arg.GetType().Name);
            return cache.GetOrAdd(key, _ =>
            {
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                {
                    MethodInfo[] ms = t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(m => m.Name == name && !m.IsGenericMethodDefinition).ToArray();
                    MethodInfo withArg = ms.FirstOrDefault(m => m.GetParameters().Length == 1 && arg != null && m.GetParameters()[0].ParameterType.IsInstanceOfType(arg));
                    MethodInfo noArg = ms.FirstOrDefault(m => m.GetParameters().Length == 0);
                    MethodInfo found = withArg ?? noArg;
                    if (found != null) return found;
                }
                return null;
            });
        }
    }
}
