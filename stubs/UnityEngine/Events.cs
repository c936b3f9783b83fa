// Stands in for UnityEngine.Events (UnityEvent, UnityAction) and UnityEngine.EventSystems (UIBehaviour, pointer click).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] internal List<Delegate> m_Listeners = new List<Delegate>();

        protected void Add(Delegate d) { if (d != null) m_Listeners.Add(d); }
        protected void Remove(Delegate d) { int i = m_Listeners.FindLastIndex(x => x.Equals(d)); if (i >= 0) m_Listeners.RemoveAt(i); }
        public void RemoveAllListeners() => m_Listeners.Clear();

        // Each listener is called; an exception is logged and the others still run (as Unity's UI events).
        protected void Raise(params object[] args)
        {
            foreach (var d in m_Listeners.ToArray())
            {
                try { d.DynamicInvoke(args); }
                catch (System.Reflection.TargetInvocationException e) { Engine.LogException(e.InnerException ?? e); }
            }
        }

        // Copy for Instantiate: listeners bound to objects inside the copied tree are bound to the copies.
        internal UnityEventBase CloneFor(Dictionary<object, object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            // In Unity, listeners added with AddListener are not serialized, so Instantiate gives
            // the copy none of them and only persistent listeners set in the Inspector carry over;
            // this stub copies every one.
            foreach (var d in m_Listeners)
            {
                if (d.Target is Object o && map.TryGetValue(o, out var n))
                    copy.m_Listeners.Add(Delegate.CreateDelegate(d.GetType(), n, d.Method));
                else copy.m_Listeners.Add(d);
            }
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() => Raise();
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) => Raise(arg0);
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1) => Raise(arg0, arg1);
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) => Raise(arg0, arg1, arg2);
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class BaseEventData { }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public InputButton button;
        public Vector2 position;
        public GameObject pointerPress;
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }
        /// <summary>
        /// This only stores the object; Unity's SetSelectedGameObject also sends a deselect event
        /// to the previous selection and a select event to the new one, which never happens here.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
    }
}
