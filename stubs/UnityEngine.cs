// Stand-in for the game engine (UnityEngine): the members the mod calls, and the few the host uses
// to press keys, click buttons and read what the GUI drew. Nothing is rendered.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class GameObject
    {
        private readonly List<Component> _components = new List<Component>();
        public string name;
        public readonly Transform transform = new Transform();

        public GameObject(string name) => this.name = name;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            _components.Add(component);
            Call(component, "Awake");
            return component;
        }

        public void SendMessage(string methodName) => Array.ForEach(_components.ToArray(), c => Call(c, methodName));

        private static void Call(Component component, string methodName) =>
            component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
    }

    public class Component
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
    }

    public class MonoBehaviour : Component { }

    public class Transform
    {
        public Vector3 position;
        public Quaternion rotation;
    }

    public struct Vector3
    {
        public float x, y, z;
        public static Vector3 up => new Vector3(0f, 1f, 0f);

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static float Distance(Vector3 a, Vector3 b) =>
            (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
    }

    public struct Quaternion { }

    // Vector2 and Rect only place things on the screen, which is not drawn here.
    public struct Vector2
    {
        public Vector2(float x, float y) { }
    }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height) { }
    }

    public struct Color
    {
        public float r, g, b, a;
        public static Color clear => new Color(0f, 0f, 0f, 0f);

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Max(0f, Math.Min(1f, t));
        public static float Abs(float f) => Math.Abs(f);
    }

    public enum KeyCode
    {
        Escape,
        F7
    }

    public enum TextureFormat
    {
        RGBA32
    }

    public class Texture2D
    {
        private readonly Color[,] _pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain) => _pixels = new Color[width, height];
        public void SetPixel(int x, int y, Color color) => _pixels[x, y] = color;
        public Color GetPixel(int x, int y) => _pixels[x, y];

        // The engine uploads the pixels to the graphics card here.
        public void Apply() { }
    }

    public class Sprite
    {
        public Texture2D texture;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public static class Input
    {
        private static HashSet<KeyCode> _pressed = new HashSet<KeyCode>(), _down = new HashSet<KeyCode>();

        // A key the host presses is down in the next frame only.
        public static void Press(KeyCode key) => _pressed.Add(key);
        public static bool GetKeyDown(KeyCode key) => _down.Contains(key);

        public static void NextFrame()
        {
            _down = _pressed;
            _pressed = new HashSet<KeyCode>();
        }
    }

    public class GUILayoutOption { }

    public static class GUI
    {
        // What the last GUI pass drew: window titles, labels and "[button]"s, a line each.
        public static readonly List<string> Screen = new List<string>();
        private static string _click, _clicked;

        // The host clicks the n-th button with that text; the click lands in the next pass only.
        public static void Click(string text, int n) => _click = n + " " + text;

        public static void NextPass()
        {
            Screen.Clear();
            _clicked = _click;
            _click = null;
        }

        internal static bool Button(string text)
        {
            Screen.Add("[" + text + "]");
            return Screen.FindAll(line => line == "[" + text + "]").Count + " " + text == _clicked;
        }

        public static Rect Window(int id, Rect clientRect, Action<int> func, string text)
        {
            Screen.Add(text);
            func(id);
            return clientRect;
        }

        // The engine moves the window with the mouse here.
        public static void DragWindow() { }
    }

    public static class GUILayout
    {
        public static void Label(string text) => GUI.Screen.Add(text);
        public static bool Button(string text, params GUILayoutOption[] options) => GUI.Button(text);
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static GUILayoutOption Width(float width) => new GUILayoutOption();

        // Layout groups only arrange what is drawn.
        public static void EndScrollView() { }
        public static void BeginHorizontal() { }
        public static void EndHorizontal() { }
    }
}
