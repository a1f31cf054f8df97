// Unity 引擎的替身（stand-in）：不是真的引擎，無畫面、無聲音，只有本專案呼叫的成員。
// 場景是一張物件清單；PlayerLoop.Frame 跑一幀；音效與 Gizmos 只印出會播放或畫出的東西。
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 up => new Vector2(0, 1);
        public static Vector2 right => new Vector2(1, 0);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        /// <summary>
        /// Exact float comparison; Unity's == counts vectors within about 1e-5 of each other as
        /// equal.
        /// </summary>
        public static bool operator ==(Vector2 a, Vector2 b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        /// <summary>
        /// Prints plain numbers such as (10, 9); Unity's vector ToString uses fixed decimal places.
        /// </summary>
        public override string ToString() => $"({x}, {y})";
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z = 0)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Vector3 normalized
        {
            get
            {
                float length = MathF.Sqrt(x * x + y * y + z * z);
                return length > 0 ? new Vector3(x / length, y / length, z / length) : this;
            }
        }

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    public class Object
    {
        public string name;

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            // The clone is always active and its behaviours get Awake, whatever the original's
            // state. Unity keeps the original's active state, so an inactive prefab gives an
            // inactive clone.
            GameObject go = new GameObject(original.name + "(Clone)");
            go.transform.position = position;
            foreach (Component c in original.components.Skip(1))
            {
                Component copy = (Component)c.MemberwiseClone();
                copy.gameObject = go;
                go.Attach(copy);
            }
            return go;
        }

        public static void Destroy(GameObject obj)
        {
            // Takes effect at once and drops the object from the scene list; Unity defers
            // destruction to the end of the frame.
            obj.activeSelf = false;
            GameObject.scene.Remove(obj);
            foreach (MonoBehaviour b in obj.components.OfType<MonoBehaviour>())
            {
                b.Send("OnDestroy");
            }
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive = false)
        {
            // Results follow creation order; Unity promises no order.
            return GameObject.scene.Where(go => includeInactive || go.activeSelf).SelectMany(go => go.components.OfType<T>()).ToArray();
        }
    }

    public class GameObject : Object
    {
        internal static List<GameObject> scene = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        public Transform transform;
        public bool activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            scene.Add(this);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            Attach(c);
            return c;
        }

        internal void Attach(Component c)
        {
            components.Add(c);
            (c as MonoBehaviour)?.Send("Awake");
        }

        public void SetActive(bool value) => activeSelf = value;
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public new string name => gameObject.name;
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        public Vector3 position;
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        internal void Send(string message)
        {
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);
        }
    }

    public class Collider2D : Component
    {
    }

    public class AudioClip : Object
    {
    }

    // 代替喇叭：印出播放的音效名稱
    public class AudioSource : Component
    {
        public void PlayOneShot(AudioClip clip) => Console.WriteLine("♪ " + clip.name);
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public enum KeyCode
    {
        UpArrow, DownArrow, RightArrow, LeftArrow
    }

    public static class Input
    {
        internal static HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        // 主機部分按下按鍵，下一幀放開
        public static void Press(KeyCode key) => pressed.Add(key);

        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Physics2D
    {
        // 每個碰撞體是以物件為中心的一格
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius)
        {
            return Object.FindObjectsOfType<Collider2D>().Where(c =>
            {
                float dx = MathF.Max(MathF.Abs(point.x - c.transform.position.x) - 0.5f, 0);
                float dy = MathF.Max(MathF.Abs(point.y - c.transform.position.y) - 0.5f, 0);
                return dx * dx + dy * dy < radius * radius;
            }).ToArray();
        }
    }

    public static class Debug
    {
        /// <summary>
        /// The context is ignored here; Unity uses it to point to the object when the message is
        /// selected in the editor.
        /// </summary>
        public static void Log(object message, Object context) => Console.WriteLine(message);
    }

    public static class Gizmos
    {
        public static void DrawWireCube(Vector3 center, Vector3 size) => Console.WriteLine($"Gizmos: wire cube {center} size {size}");

        public static void DrawWireSphere(Vector3 center, float radius) => Console.WriteLine($"Gizmos: wire sphere {center} radius {radius}");
    }

    public static class PlayerLoop
    {
        public static event Action frameEnded;

        // 跑一幀：新的行為先 Start，再全部 Update、LateUpdate，最後放開按鍵
        public static void Frame(float seconds)
        {
            Time.deltaTime = seconds;
            MonoBehaviour[] all = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (MonoBehaviour b in all.Where(b => !b.started))
            {
                b.started = true;
                b.Send("Start");
            }
            foreach (string message in new[] { "Update", "LateUpdate" })
            {
                foreach (MonoBehaviour b in all.Where(b => b.gameObject.activeSelf))
                {
                    b.Send(message);
                }
            }
            frameEnded?.Invoke();
            Time.time += seconds;
            Input.pressed.Clear();
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }
}
