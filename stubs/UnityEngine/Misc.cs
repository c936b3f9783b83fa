// Stands in for Unity's small services: Debug, Application, Screen, Input, KeyCode, Camera, GUI, GUIUtility,
// JsonUtility, RectTransformUtility, pointer messages, SceneManagement and Rendering.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// Every level writes the same way to standard error, and the context object is ignored;
        /// Unity keeps warnings and errors apart in its console and links each entry to its context
        /// object.
        /// </summary>
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void Log(object message, Object context) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message, Object context) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message, Object context) => Console.Error.WriteLine(message);
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
        public static void LogException(Exception exception, Object context) => Console.Error.WriteLine(exception);
    }

    public static class Application
    {
        /// <summary>
        /// Unlike Unity, where this path is read-only and chosen by the platform, here it can be
        /// set and defaults to a folder under the system temp directory.
        /// </summary>
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "Alrerix");
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed at 1920 by 1080 whatever the host does; in Unity it follows the real
        /// window or display.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39,
        LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312,
        AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    public static class Input
    {
        internal static HashSet<KeyCode> s_PendingKeys = new HashSet<KeyCode>(), s_Keys = new HashSet<KeyCode>(), s_PrevKeys = new HashSet<KeyCode>();
        internal static HashSet<int> s_PendingButtons = new HashSet<int>(), s_Buttons = new HashSet<int>(), s_PrevButtons = new HashSet<int>();
        internal static Vector3 s_MousePosition;

        internal static void Reset()
        {
            s_PendingKeys.Clear(); s_Keys.Clear(); s_PrevKeys.Clear();
            s_PendingButtons.Clear(); s_Buttons.Clear(); s_PrevButtons.Clear();
            s_MousePosition = Vector3.zero;
        }
        // Keys and buttons pressed by the host are held for one frame and released after it.
        internal static void BeginFrame()
        {
            s_PrevKeys = s_Keys; s_Keys = s_PendingKeys; s_PendingKeys = new HashSet<KeyCode>();
            s_PrevButtons = s_Buttons; s_Buttons = s_PendingButtons; s_PendingButtons = new HashSet<int>();
        }

        public static Vector3 mousePosition => s_MousePosition;
        public static bool GetKey(KeyCode key) => s_Keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Keys.Contains(key) && !s_PrevKeys.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !s_Keys.Contains(key) && s_PrevKeys.Contains(key);
        public static bool GetMouseButton(int button) => s_Buttons.Contains(button);
        public static bool GetMouseButtonDown(int button) => s_Buttons.Contains(button) && !s_PrevButtons.Contains(button);
        public static bool GetMouseButtonUp(int button) => !s_Buttons.Contains(button) && s_PrevButtons.Contains(button);
    }

    // The screen and the world coincide: a screen point is the same world point. Nothing is drawn.
    public sealed class Camera : Behaviour
    {
        public Color backgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0.019607844f);
        public static Camera main
        {
            get
            {
                foreach (var go in StandIn.SceneObjects)
                    if (go.tag == "MainCamera" && go.activeInHierarchy)
                    {
                        var c = go.GetComponent<Camera>();
                        if (c != null && c.enabled) return c;
                    }
                return null;
            }
        }
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public class Material : Object
    {
        public Color color = Color.white;
    }

    // ColorPickerTester's renderer: a material whose colour is kept.
    public class Renderer : Component
    {
        public Material material { get; set; } = new Material();
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The camera is ignored and the result is always true; Unity projects the point through
        /// the camera and returns false when it cannot reach the rectangle's plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector2 local = rect.InverseTransformPoint(screenPoint);
            var r = rect.rect;
            return local.x >= r.xMin && local.x <= r.xMax && local.y >= r.yMin && local.y <= r.yMax;
        }
    }

    public static class GUI
    {
        /// <summary>
        /// The body is empty, so nothing is drawn; in Unity this draws the texture during OnGUI.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image) { }
    }

    public static class GUIUtility
    {
        /// <summary>
        /// This is only a string kept in memory, not the system clipboard that Unity reads and
        /// writes.
        /// </summary>
        public static string systemCopyBuffer { get; set; } = "";
    }

    // Public fields (and [SerializeField] private ones) through System.Text.Json; properties are left out, as Unity.
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions s_Options = new JsonSerializerOptions
        {
            IncludeFields = true,
            NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } },
        };
        static readonly JsonSerializerOptions s_Pretty = new JsonSerializerOptions(s_Options) { WriteIndented = true };

        static void FieldsOnly(JsonTypeInfo ti)
        {
            if (ti.Kind != JsonTypeInfoKind.Object) return;
            for (int i = ti.Properties.Count - 1; i >= 0; i--)
                if (ti.Properties[i].AttributeProvider is PropertyInfo) ti.Properties.RemoveAt(i);
            for (var t = ti.Type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.GetCustomAttribute<SerializeField>() == null) continue;
                    var p = ti.CreateJsonPropertyInfo(f.FieldType, f.Name);
                    var field = f;
                    p.Get = o => field.GetValue(o);
                    p.Set = (o, v) => field.SetValue(o, v);
                    ti.Properties.Add(p);
                }
        }

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? s_Pretty : s_Options);
        public static T FromJson<T>(string json) => string.IsNullOrEmpty(json) ? default : JsonSerializer.Deserialize<T>(json, s_Options);
    }

    // Pointer messages from the host's pointer: OnMouseEnter/Over/Exit to the behaviours whose rectangle holds it,
    // and a click (press and release over the same handler) to the IPointerClickHandler above the topmost graphic.
    static class Pointer
    {
        static HashSet<MonoBehaviour> s_Over = new HashSet<MonoBehaviour>();
        static readonly Dictionary<int, Component> s_PressHandler = new Dictionary<int, Component>();

        internal static void Reset() { s_Over = new HashSet<MonoBehaviour>(); s_PressHandler.Clear(); }

        static bool Contains(Transform t, Vector3 p)
        {
            var rt = (RectTransform)t;
            Vector2 local = rt.InverseTransformPoint(p);
            var r = rt.rect;
            return local.x >= r.xMin && local.x < r.xMax && local.y >= r.yMin && local.y < r.yMax;
        }

        internal static void Frame()
        {
            var pos = Input.mousePosition;
            var now = new HashSet<MonoBehaviour>();
            var order = new List<MonoBehaviour>();
            foreach (var go in StandIn.SceneObjects)
            {
                if (!go.activeInHierarchy || !Contains(go.transform, pos)) continue;
                foreach (var c in go.m_Components)
                    if (c is MonoBehaviour mb && mb.m_OnEnabled && !mb.m_Destroyed && now.Add(mb)) order.Add(mb);
            }
            foreach (var mb in s_Over) if (!now.Contains(mb) && !mb.m_Destroyed) Engine.Call(mb, "OnMouseExit");
            foreach (var mb in order) if (!s_Over.Contains(mb)) Engine.Call(mb, "OnMouseEnter");
            foreach (var mb in order) if (!mb.m_Destroyed) Engine.Call(mb, "OnMouseOver");
            s_Over = now;

            for (int b = 0; b < 3; b++)
            {
                if (Input.GetMouseButtonDown(b)) s_PressHandler[b] = ClickHandler(pos);
                if (Input.GetMouseButtonUp(b) && s_PressHandler.TryGetValue(b, out var h))
                {
                    s_PressHandler.Remove(b);
                    if (h != null && h == ClickHandler(pos))
                    {
                        var data = new PointerEventData { button = (PointerEventData.InputButton)b, position = pos, pointerPress = h.gameObject };
                        try { ((IPointerClickHandler)h).OnPointerClick(data); }
                        catch (Exception e) { Engine.LogException(e); }
                    }
                }
            }
        }

        // The last raycast target in hierarchy order under the pointer, then up its parents to a click handler.
        static Component ClickHandler(Vector3 pos)
        {
            GameObject top = null;
            foreach (var go in StandIn.SceneObjects)
                if (go.transform.m_Parent == null) Walk(go, pos, ref top);
            for (var t = top?.transform; t != null; t = t.m_Parent)
                foreach (var c in t.m_GameObject.m_Components)
                    if (c is IPointerClickHandler && c is Behaviour b && b.isActiveAndEnabled) return c;
            return null;
        }

        static void Walk(GameObject go, Vector3 pos, ref GameObject top)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.m_Components)
                if (c is UI.Graphic g && g.raycastTarget && g.enabled && Contains(go.transform, pos)) { top = go; break; }
            foreach (var ch in go.transform.m_Children.ToArray()) Walk(ch.m_GameObject, pos, ref top);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    // Only the namespace is used (a using line); there is one scene, loaded by StandIn.LoadScene.
    public static class SceneManager { }
}

namespace UnityEngine.Rendering
{
    // Only the namespace is used (a using line).
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
