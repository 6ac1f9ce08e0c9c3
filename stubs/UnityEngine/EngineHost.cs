// Plain stand-in for the Unity engine: the player loop, time, screen, cursor and keyboard, stepped by the
// host program (the example or a test) instead of the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class Time
    {
        public static float unscaledTime { get; internal set; }
    }

    public static class Screen
    {
        public static int height => 1080;
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
        public static bool GetKey(KeyCode key) => Down.Contains(key);
    }

    public static class EngineHost
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        private static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();

        private const float FrameTime = 1f / 30f;

        // One frame: Update, LateUpdate, the layout pass, OnGUI; then the clock moves on.
        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                Run("Update");
                Run("LateUpdate");
                UI.LayoutPass.Run();
                GUI.BeginPass();
                Run("OnGUI");
                GUI.EndPass();
                Input.Down.Clear();
                Time.unscaledTime += FrameTime;
            }
        }

        // The key goes down in the next frame and is up again after it.
        public static void PressKey(KeyCode key) => Input.Down.Add(key);

        // Destroys every object and puts the clock, keys and cursor back.
        public static void Clear()
        {
            foreach (GameObject o in Objects.ToArray()) Object.Destroy(o);
            Time.unscaledTime = 0f;
            Input.Down.Clear();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            GUI.Reset();
        }

        private static void Run(string message)
        {
            foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>())
                if (b != null && b.enabled && b.gameObject.activeInHierarchy) Invoke(b, message);
        }

        internal static void Invoke(MonoBehaviour behaviour, string message)
        {
            Type type = behaviour.GetType();
            if (!Methods.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                Methods[(type, message)] = method;
            }
            try
            {
                method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }
}
