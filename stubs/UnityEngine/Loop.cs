// The Unity engine's plain stand-in (not Unity): game time, the frame loop and coroutines, input,
// the GUI drawn each frame and the log.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>One frame is one fixed step.</summary>
        public static float deltaTime => 0.02f;
        public static float time { get; internal set; }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class WaitForEndOfFrame { }

    public static class Screen
    {
        public static int width = 800, height = 600;
    }

    public enum KeyCode { S, Space }

    public static class Input
    {
        /// <summary>Screen pixels, origin bottom left.</summary>
        public static Vector3 mousePosition;
        internal static bool mouseDown, mouseUp;
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && mouseUp;
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);
        public static float GetAxis(string axisName) => axes.GetValueOrDefault(axisName);

        /// <summary>Set by the host: the left button goes down (or up) for the next frame only.</summary>
        public static void SetMouseButton(bool down)
        {
            if (down) mouseDown = true; else mouseUp = true;
        }

        /// <summary>Set by the host: the key goes down (or up) for the next frame only.</summary>
        public static void SetKey(KeyCode key, bool down) => (down ? keysDown : keysUp).Add(key);

        /// <summary>Set by the host: the axis stays at this value until it is set again.</summary>
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        internal static void EndFrame()
        {
            mouseDown = mouseUp = false;
            keysDown.Clear();
            keysUp.Clear();
        }
    }

    public static class GUI
    {
        /// <summary>One control drawn: its kind (Button, Label, Toggle), place, caption, colour and toggle state.</summary>
        public record Drawn(string kind, Rect rect, string text, Color color, bool value);

        public static Color color = Color.white;

        /// <summary>What OnGUI drew in the last frame.</summary>
        public static readonly List<Drawn> drawn = new List<Drawn>();

        // GUI rects count from the top left; the mouse from the bottom left.
        static bool Clicked(Rect rect) =>
            Input.mouseDown && rect.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));

        public static bool Button(Rect rect, string text)
        {
            drawn.Add(new Drawn("Button", rect, text, color, false));
            return Clicked(rect);
        }

        public static void Label(Rect rect, string text) => drawn.Add(new Drawn("Label", rect, text, color, false));

        public static bool Toggle(Rect rect, bool value, string text)
        {
            if (Clicked(rect)) value = !value;
            drawn.Add(new Drawn("Toggle", rect, text, color, value));
            return value;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.log(message?.ToString());
        public static void DrawLine(Vector3 start, Vector3 end) { }
    }

    /// <summary>
    /// The stand-in's own loop, as plain as the host needs: Reset empties the scene, Frame runs one
    /// frame (Start, FixedUpdate, Update, coroutines, OnGUI, end-of-frame coroutines, due
    /// destroys), and log receives every line the scripts print and every sound played.
    /// </summary>
    public static class Engine
    {
        public static Action<string> log = Console.WriteLine;

        /// <summary>Every object in the scene, children included.</summary>
        public static readonly List<GameObject> scene = new List<GameObject>();

        internal static readonly List<(float time, Object obj)> destroyAt = new List<(float, Object)>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static int frame;

        internal class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public object wait;
            public float due;
            public int frame;
        }

        public static void Reset()
        {
            scene.Clear();
            destroyAt.Clear();
            routines.Clear();
            Input.axes.Clear();
            Input.EndFrame();
            Input.mousePosition = default;
            Time.time = 0;
            frame = 0;
        }

        /// <summary>Takes a prefab and its children out of the scene: no script runs on it and no ray hits it.</summary>
        public static void KeepOutOfScene(GameObject prefab)
        {
            scene.Remove(prefab);
            foreach (var child in prefab.transform.children) KeepOutOfScene(child.gameObject);
        }

        public static void Frame()
        {
            frame++;
            Time.time += Time.deltaTime;
            var scripts = scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
            foreach (var script in scripts.Where(s => !s.started))
            {
                script.started = true;
                Send(script, "Start");
            }
            foreach (var script in scripts) Send(script, "FixedUpdate");
            foreach (var script in scripts) Send(script, "Update");
            Step(r => r.wait is not WaitForEndOfFrame && r.frame < frame && Time.time >= r.due);
            GUI.drawn.Clear();
            foreach (var script in scripts)
            {
                GUI.color = Color.white;
                Send(script, "OnGUI");
            }
            Step(r => r.wait is WaitForEndOfFrame);
            foreach (var due in destroyAt.Where(d => d.time <= Time.time + 1e-4f).ToList())
            {
                destroyAt.Remove(due);
                Remove(due.obj);
            }
            Input.EndFrame();
        }

        static void Remove(Object obj)
        {
            obj.destroyed = true;
            if (obj is not GameObject g) return;
            scene.Remove(g);
            g.transform.parent?.children.Remove(g.transform);
            foreach (var c in g.components) c.destroyed = true;
            foreach (var child in g.transform.children.ToList()) Remove(child.gameObject);
        }

        static void Send(MonoBehaviour script, string message)
        {
            if (!script || !script.gameObject.activeInHierarchy) return;
            var key = (script.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
                messages[key] = method = script.GetType().GetMethod(message,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            if (method != null) Call(script, method, null);
        }

        /// <summary>As in the engine, an exception in a script is logged and the frame goes on.</summary>
        internal static object Call(MonoBehaviour script, MethodInfo method, object[] args)
        {
            try { return method.Invoke(script, args); }
            catch (TargetInvocationException e) { log("Exception: " + e.InnerException.Message); return null; }
        }

        /// <summary>Runs a coroutine to its next yield and keeps it while it has more to run.</summary>
        internal static void Resume(Routine routine)
        {
            routines.Remove(routine);
            try
            {
                if (!routine.body.MoveNext()) return;
            }
            catch (Exception e)
            {
                log("Exception: " + e.Message);
                return;
            }
            routine.wait = routine.body.Current;
            routine.frame = frame;
            routine.due = routine.wait is WaitForSeconds w ? Time.time + w.seconds - 1e-4f : 0;
            routines.Add(routine);
        }

        static void Step(Func<Routine, bool> ready)
        {
            foreach (var routine in routines.Where(ready).ToList())
            {
                if (routine.owner) Resume(routine);
                else routines.Remove(routine);
            }
        }
    }
}
