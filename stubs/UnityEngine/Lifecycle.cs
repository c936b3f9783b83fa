// Stands in for Unity's player loop: life cycle messages, coroutines, Invoke, Destroy, Instantiate, the main-thread
// SynchronizationContext, and the host-only StandIn API that loads the scene and runs frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal float m_Seconds; public WaitForSeconds(float seconds) { m_Seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class AsyncOperation : YieldInstruction
    {
        internal volatile bool m_Done;
        /// <summary>
        /// Only isDone exists here, set by engine code; Unity's AsyncOperation also has progress,
        /// priority, allowSceneActivation and a completed event, none of which this stub provides.
        /// </summary>
        public bool isDone => m_Done;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal object m_Wait;
        internal bool m_Done;
        internal long m_YieldFrame;
        internal long m_EndOfFrame;
        internal double m_ResumeAt;
        internal List<Coroutine> m_Waiters = new List<Coroutine>();
    }

    public static class Time
    {
        internal static double s_Time;
        public static float time => (float)s_Time;
        /// <summary>
        /// This stub gives a fixed 1/60 s, the same step RunFrame adds to Time.time each frame; in
        /// Unity deltaTime is the measured length of the last frame, changes from frame to frame
        /// and scales with Time.timeScale.
        /// </summary>
        public static float deltaTime => 1f / 60f;
    }

    /// <summary>Host-only control of the engine stand-in (not Unity API).</summary>
    public static class StandIn
    {
        public static bool Loading { get; internal set; } = true;
        public static List<Exception> Exceptions { get; } = new List<Exception>();
        public static IEnumerable<GameObject> SceneObjects => Engine.LiveObjects();

        public static void Reset() => Engine.Reset();
        public static void MarkPrefab(GameObject go) { go.m_IsAsset = true; }
        public static void LoadScene() => Engine.LoadScene();
        public static void RunFrame() => Engine.RunFrame();
        public static void RunSeconds(float seconds) => Engine.RunSeconds(seconds);
        public static void PressKeys(params KeyCode[] keys) { foreach (var k in keys) Input.s_PendingKeys.Add(k); }
        public static void PressMouse(int button) { Input.s_PendingButtons.Add(button); }
        public static void SetPointer(Vector3 position) { Input.s_MousePosition = position; }
    }

    // Main-thread context as Unity's: posted continuations run inside frames.
    sealed class MainThreadContext : SynchronizationContext
    {
        readonly object m_Lock = new object();
        List<(SendOrPostCallback, object)> m_Queue = new List<(SendOrPostCallback, object)>();
        internal int m_Operations;
        internal Thread m_Thread;
        public override void Post(SendOrPostCallback d, object state) { lock (m_Lock) m_Queue.Add((d, state)); }
        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == m_Thread) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }
        public override SynchronizationContext CreateCopy() => this;
        public override void OperationStarted() => Interlocked.Increment(ref m_Operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref m_Operations);
        internal bool HasQueued { get { lock (m_Lock) return m_Queue.Count > 0; } }
        internal void Drain()
        {
            List<(SendOrPostCallback, object)> work;
            lock (m_Lock) { work = m_Queue; m_Queue = new List<(SendOrPostCallback, object)>(); }
            foreach (var (d, s) in work)
            {
                try { d(s); } catch (Exception e) { Engine.LogException(e); }
            }
        }
    }

    static class Engine
    {
        internal static int s_Suspend;
        internal static long s_Frame;
        static bool s_InEndOfFrame;
        static List<GameObject> s_Objects = new List<GameObject>();
        static List<Coroutine> s_Coroutines = new List<Coroutine>();
        static List<(MonoBehaviour mb, string name, double due)> s_Invokes = new List<(MonoBehaviour, string, double)>();
        static List<(Object obj, double due)> s_Destroys = new List<(Object, double)>();
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        static MainThreadContext s_Context = new MainThreadContext();

        internal static void Reset()
        {
            s_Objects = new List<GameObject>();
            s_Coroutines = new List<Coroutine>();
            s_Invokes = new List<(MonoBehaviour, string, double)>();
            s_Destroys = new List<(Object, double)>();
            s_Context = new MainThreadContext();
            s_Suspend = 0; s_Frame = 0; s_InEndOfFrame = false;
            Time.s_Time = 0;
            Input.Reset();
            GUIUtility.systemCopyBuffer = "";
            StandIn.Exceptions.Clear();
            StandIn.Loading = true;
            RenderTexture.active = null;
            Pointer.Reset();
            EventSystems.EventSystem.current = null;
            EnsureContext();
        }

        static void EnsureContext()
        {
            s_Context.m_Thread = Thread.CurrentThread;
            if (SynchronizationContext.Current != s_Context) SynchronizationContext.SetSynchronizationContext(s_Context);
        }

        // Work off the main thread that the frames wait for (web requests); the end is posted so the
        // frame that sees it done still runs.
        internal static SynchronizationContext BeginWork() { s_Context.OperationStarted(); return s_Context; }
        internal static void EndWork(SynchronizationContext ctx) => ctx.Post(_ => ctx.OperationCompleted(), null);

        internal static void LogException(Exception e)
        {
            if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            StandIn.Exceptions.Add(e);
            Debug.LogException(e);
        }

        // ---- objects ----
        internal static void Register(GameObject go) => s_Objects.Add(go);

        static bool IsAsset(GameObject go)
        {
            for (var t = go.m_Transform; t != null; t = t.m_Parent) if (t.m_GameObject.m_IsAsset) return true;
            return false;
        }
        internal static IEnumerable<GameObject> LiveObjects()
        {
            foreach (var go in s_Objects.ToArray()) if (!go.m_Destroyed && !IsAsset(go)) yield return go;
        }
        static bool Live(GameObject go) => go != null && s_Suspend == 0 && !StandIn.Loading && !go.m_Destroyed && !IsAsset(go);

        static IEnumerable<MonoBehaviour> LiveBehaviours()
        {
            foreach (var go in LiveObjects())
                foreach (var c in go.m_Components.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_Destroyed) yield return mb;
        }

        // ---- life cycle ----
        static MethodInfo Method(Type type, string name)
        {
            lock (s_Methods)
            {
                if (s_Methods.TryGetValue((type, name), out var m)) return m;
                for (var t = type; t != null && t != typeof(Behaviour); t = t.BaseType)
                {
                    foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (mi.Name == name && mi.GetParameters().Length == 0 && !mi.IsGenericMethodDefinition) { m = mi; break; }
                    if (m != null) break;
                }
                s_Methods[(type, name)] = m;
                return m;
            }
        }

        // Calls a message method if the behaviour has one; exceptions are logged. IEnumerator results become coroutines.
        internal static void Call(MonoBehaviour mb, string name)
        {
            var m = Method(mb.GetType(), name);
            if (m == null) return;
            try
            {
                var r = m.Invoke(mb, null);
                if (r is IEnumerator e) StartCoroutine(mb, e);
            }
            catch (Exception e) { LogException(e); }
        }

        // Invoke and StartCoroutine(string): a parameterless method of that name (an error when there is none).
        internal static object CallByName(MonoBehaviour mb, string name)
        {
            var m = Method(mb.GetType(), name);
            if (m == null) { Debug.LogError($"Trying to Invoke method: {mb.GetType().Name}.{name} couldn't be called."); return null; }
            return m.Invoke(mb, null);
        }

        static void Activate(MonoBehaviour mb)
        {
            var go = mb.m_GameObject;
            if (mb.m_Destroyed || !go.activeInHierarchy) return;
            if (!mb.m_Awoken) { mb.m_Awoken = true; Call(mb, "Awake"); }
            if (mb.enabled && !mb.m_OnEnabled && !mb.m_Destroyed && go.activeInHierarchy) { mb.m_OnEnabled = true; Call(mb, "OnEnable"); }
        }

        static void Deactivate(MonoBehaviour mb)
        {
            if (mb.m_OnEnabled) { mb.m_OnEnabled = false; Call(mb, "OnDisable"); }
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb && Live(c.m_GameObject)) Activate(mb);
        }

        internal static void Refresh(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || !Live(b.m_GameObject)) return;
            if (b.isActiveAndEnabled) Activate(mb); else Deactivate(mb);
        }

        internal static void Refresh(GameObject go)
        {
            if (Live(go)) RefreshTree(go);
        }

        static void RefreshTree(GameObject go)
        {
            if (go.m_Destroyed) return;
            bool active = go.activeInHierarchy;
            foreach (var c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.m_Destroyed) continue;
                if (active) Activate(mb);
                else { Deactivate(mb); StopCoroutine(mb, null); }
            }
            foreach (var ch in go.m_Transform.m_Children.ToArray()) RefreshTree(ch.m_GameObject);
        }

        internal static void LoadScene()
        {
            EnsureContext();
            StandIn.Loading = false;
            foreach (var go in LiveObjects())
                if (go.m_Transform.m_Parent == null) RefreshTree(go);
        }

        // ---- frames ----
        internal static void RunFrame()
        {
            EnsureContext();
            s_Frame++;
            Time.s_Time += 1.0 / 60.0;
            Input.BeginFrame();

            RunStarts();
            Pointer.Frame();
            // Unity calls FixedUpdate on its fixed time step before Update; this stub never calls
            // FixedUpdate, so code placed there does not run.
            foreach (var mb in LiveBehaviours())
            {
                if (!mb.m_OnEnabled || mb.m_Destroyed) continue;
                if (!mb.m_Started) continue; // enabled during this frame: Start, then Update next frame
                Call(mb, "Update");
            }
            RunInvokes();
            RunCoroutines(false);
            s_Context.Drain();
            RunStarts();
            foreach (var mb in LiveBehaviours()) if (mb.m_OnEnabled && mb.m_Started && !mb.m_Destroyed) Call(mb, "LateUpdate");
            foreach (var mb in LiveBehaviours()) if (mb.m_OnEnabled && mb.m_Started && !mb.m_Destroyed) Call(mb, "OnGUI");
            s_InEndOfFrame = true;
            try { RunCoroutines(true); } finally { s_InEndOfFrame = false; }
            RunDestroys();
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                bool any = false;
                foreach (var mb in LiveBehaviours())
                {
                    if (!mb.m_OnEnabled || mb.m_Started) continue;
                    mb.m_Started = true; any = true;
                    Call(mb, "Start");
                }
                if (!any) break;
            }
        }

        internal static void RunSeconds(float seconds)
        {
            int n = (int)Math.Round(seconds * 60);
            for (int i = 0; i < n; i++) RunFrame();
            // Wait for async void work begun in frames (bounded: 60 s of game time).
            for (int i = 0; i < 3600 && (Volatile.Read(ref s_Context.m_Operations) > 0 || s_Context.HasQueued); i++)
            {
                if (!s_Context.HasQueued) Thread.Sleep(2);
                RunFrame();
            }
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{mb.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { m_Owner = mb, m_Routine = routine };
            s_Coroutines.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            if (c.m_Done) return;
            bool more;
            try { more = c.m_Routine.MoveNext(); }
            catch (Exception e) { LogException(e); Finish(c); return; }
            if (!more) { Finish(c); return; }
            var y = c.m_Routine.Current;
            c.m_YieldFrame = s_Frame;
            c.m_EndOfFrame = s_InEndOfFrame ? s_Frame + 1 : s_Frame;
            if (y is IEnumerator nested && !(y is CustomYieldInstruction))
                y = StartCoroutine(c.m_Owner, nested);
            c.m_Wait = y;
            if (y is WaitForSeconds w) c.m_ResumeAt = Time.s_Time + w.m_Seconds;
            if (y is Coroutine inner && !inner.m_Done) inner.m_Waiters.Add(c);
        }

        static void Finish(Coroutine c)
        {
            c.m_Done = true;
            s_Coroutines.Remove(c);
            foreach (var w in c.m_Waiters.ToArray())
                if (!w.m_Done && w.m_Wait == c && !w.m_Owner.m_Destroyed && w.m_Owner.m_GameObject.activeInHierarchy) Step(w);
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            var y = c.m_Wait;
            if (y is WaitForEndOfFrame) return endOfFrame && s_Frame >= c.m_EndOfFrame;
            if (endOfFrame) return false;
            switch (y)
            {
                case Coroutine inner: return inner.m_Done;
                case WaitForSeconds _: return s_Frame > c.m_YieldFrame && Time.s_Time + 1e-9 >= c.m_ResumeAt;
                case CustomYieldInstruction cy: return !cy.keepWaiting;
                case AsyncOperation op: return op.isDone;
                default: return s_Frame > c.m_YieldFrame;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in s_Coroutines.ToArray())
            {
                if (c.m_Done) continue;
                if (c.m_Owner.m_Destroyed || !c.m_Owner.m_GameObject.activeInHierarchy) { c.m_Done = true; s_Coroutines.Remove(c); continue; }
                bool ready;
                try { ready = Ready(c, endOfFrame); }
                catch (Exception e) { LogException(e); c.m_Done = true; s_Coroutines.Remove(c); continue; }
                if (ready) Step(c);
            }
        }

        // Stops one coroutine of the behaviour, or all of them when co is null.
        internal static void StopCoroutine(MonoBehaviour mb, Coroutine co)
        {
            foreach (var c in s_Coroutines.ToArray())
            {
                if (c.m_Owner != (object)mb || (co != null && c != co)) continue;
                c.m_Done = true;
                s_Coroutines.Remove(c);
            }
        }

        // ---- Invoke ----
        internal static void Invoke(MonoBehaviour mb, string name, float delay) => s_Invokes.Add((mb, name, Time.s_Time + delay));
        static void CancelInvoke(MonoBehaviour mb) => s_Invokes.RemoveAll(i => i.mb == (object)mb);

        static void RunInvokes()
        {
            foreach (var inv in s_Invokes.ToArray())
            {
                if (Time.s_Time + 1e-9 < inv.due) continue;
                int i = s_Invokes.IndexOf(inv);
                if (i < 0) continue;
                s_Invokes.RemoveAt(i);
                if (inv.mb.m_Destroyed) continue;
                try { CallByName(inv.mb, inv.name); } catch (Exception e) { LogException(e); }
            }
        }

        // ---- destroy ----
        internal static void Destroy(Object obj, float t)
        {
            if ((object)obj == null) return;
            s_Destroys.Add((obj, Time.s_Time + t));
        }

        static void RunDestroys()
        {
            foreach (var d in s_Destroys.ToArray())
            {
                if (Time.s_Time + 1e-9 < d.due) continue;
                s_Destroys.Remove(d);
                DestroyNow(d.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.m_Destroyed) return;
            if (obj is GameObject go)
            {
                DestroyTree(go);
                go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
            }
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted.");
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.m_GameObject.m_Components.Remove(c);
            }
            else obj.m_Destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                Deactivate(mb);
                if (mb.m_Awoken) Call(mb, "OnDestroy");
                StopCoroutine(mb, null);
                CancelInvoke(mb);
            }
            c.m_Destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray()) if (!(c is Transform)) DestroyComponent(c);
            foreach (var ch in go.m_Transform.m_Children.ToArray()) DestroyTree(ch.m_GameObject);
            go.m_Transform.m_Destroyed = true;
            go.m_Destroyed = true;
            s_Objects.Remove(go);
        }

        // ---- find ----
        internal static Object FindObjectOfType(Type type, bool includeInactive = false)
        {
            foreach (var go in LiveObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) return go;
                foreach (var c in go.m_Components)
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        // ---- Instantiate ----
        internal static Object Instantiate(Object original, Transform parent, bool worldStays)
        {
            if ((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.m_GameObject;
            if (src == null) return original.CloneObject();
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy;
            s_Suspend++;
            try
            {
                copy = CloneTree(src, map);
                copy.name = src.name + "(Clone)";
                foreach (var kv in map)
                    if (kv.Key is Component sc) Cloner.CopyFields(sc, (Component)kv.Value, map);
                if (parent != null) copy.m_Transform.SetParent(parent, worldStays);
            }
            finally { s_Suspend--; }
            Refresh(copy);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var dst = new GameObject(src.name);
            dst.m_ActiveSelf = src.m_ActiveSelf;
            dst.tag = src.tag;
            map[src] = dst;
            map[src.m_Transform] = dst.m_Transform;
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var dc = (Component)Activator.CreateInstance(c.GetType(), true);
                dc.m_GameObject = dst;
                dst.m_Components.Add(dc);
                map[c] = dc;
            }
            foreach (var ch in src.m_Transform.m_Children)
            {
                var dch = CloneTree(ch.m_GameObject, map);
                dch.m_Transform.m_Parent = dst.m_Transform;
                dst.m_Transform.m_Children.Add(dch.m_Transform);
            }
            return dst;
        }
    }

    // Copies serialized fields as Unity's Instantiate does: public or [SerializeField] fields of scripts (all fields of
    // the stand-ins), references into the copied tree pointed at the copies, lists and serializable classes copied.
    static class Cloner
    {
        static readonly Dictionary<Type, List<FieldInfo>> s_Fields = new Dictionary<Type, List<FieldInfo>>();
        static readonly Assembly s_Stubs = typeof(Object).Assembly;

        internal static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth = 0)
        {
            foreach (var f in Fields(src.GetType()))
                f.SetValue(dst, Clone(f.GetValue(src), map, depth));
        }

        static List<FieldInfo> Fields(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out var l)) return l;
                l = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly) continue;
                        bool stub = t.Assembly == s_Stubs;
                        if (!stub && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                        if (!Serializable(f.FieldType)) continue;
                        l.Add(f);
                    }
                s_Fields[type] = l;
                return l;
            }
        }

        static bool Serializable(Type t)
        {
            // Any struct passes here, so its fields are copied by value; Unity serializes a custom
            // struct field only when the struct is marked [Serializable], so Unity does not carry
            // an unmarked struct's value over to the copy.
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType) return true;
            if (typeof(Object).IsAssignableFrom(t) || typeof(Events.UnityEventBase).IsAssignableFrom(t)) return true;
            // An array of arrays or of lists passes here when its innermost element type does, and
            // the List check below behaves the same way; Unity does not serialize nested
            // containers such as int[][] or List<List<int>>, so Unity would not copy them.
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
            if (t.Assembly == typeof(object).Assembly) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static object Clone(object v, Dictionary<object, object> map, int depth)
        {
            switch (v)
            {
                // A null field stays null in the copy; Unity's serializer writes a null array,
                // List or plain serializable class as an empty instance, so in Unity the copy gets
                // an empty one instead.
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case Events.UnityEventBase e: return e.CloneFor(map);
                case string _: return v;
            }
            var t = v.GetType();
            if (t.IsValueType) return v;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(Clone(a.GetValue(i), map, depth), i);
                return na;
            }
            if (v is IList list)
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var x in list) nl.Add(Clone(x, map, depth));
                return nl;
            }
            if (depth >= 10) return null;
            var copy = Activator.CreateInstance(t, true);
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }
    }
}
