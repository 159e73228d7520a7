// Stand-in for the Unity engine: plain objects, components and transforms, with no physics, no
// rendering and no sound. Only the members the game calls are here. The host (example/) plays
// Unity's part: it places objects in the scene, sets Time and Input each frame and calls the
// behaviours.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public class Object {
        public virtual string name { get; set; }

        /// <summary>
        /// Copies a GameObject with its components and children, and places the copy in the scene.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object {
            // Only a GameObject can be copied here: any other Object fails the cast, where Unity
            // copies a component's whole object. The copy also keeps the original's name, where
            // Unity adds (Clone).
            GameObject copy = ((GameObject)(Object)original).Copy();
            GameObject.scene.Add(copy);
            return (T)(Object)copy;
        }

        /// <summary>
        /// Removes only a root object from the scene list, and at once. Unity also destroys
        /// components, waits for the end of the frame, and then makes the object compare equal to
        /// null.
        /// </summary>
        public static void Destroy(Object obj) {
            GameObject go = obj as GameObject;
            if (go != null) {
                GameObject.scene.Remove(go);
            }
        }
    }

    public class Component : Object {
        public GameObject gameObject = null;

        public Transform transform {
            get { return this.gameObject.transform; }
        }

        public override string name {
            get { return this.gameObject.name; }
            set { this.gameObject.name = value; }
        }

        public T GetComponent<T>() where T : class {
            return this.gameObject.GetComponent<T>();
        }

        internal Component Clone() {
            // A shallow copy: fields that point into the original's hierarchy still point there,
            // where Unity points them into the copy.
            return (Component)this.MemberwiseClone();
        }
    }

    public class MonoBehaviour : Component {
    }

    public class GameObject : Object {
        /// <summary>
        /// The scene's root objects: the ones the host places and the copies Instantiate makes.
        /// </summary>
        public static List<GameObject> scene = new List<GameObject>();
        public string tag = "Untagged";
        public Transform transform = null;
        private bool active = true;
        private List<Component> components = new List<Component>();

        public GameObject(string name) {
            this.name = name;
            this.transform = this.AddComponent<Transform>();
        }

        public bool activeSelf {
            get { return this.active; }
        }

        public void SetActive(bool value) {
            this.active = value;
        }

        public T AddComponent<T>() where T : Component, new() {
            T component = new T();
            component.gameObject = this;
            this.components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : class {
            T[] found = this.GetComponents<T>();
            return found.Length > 0 ? found[0] : null;
        }

        public T[] GetComponents<T>() where T : class {
            List<T> found = new List<T>();
            foreach (Component component in this.components) {
                if (component is T) {
                    found.Add(component as T);
                }
            }
            return found.ToArray();
        }

        public T GetComponentInChildren<T>() where T : class {
            T[] found = this.GetComponentsInChildren<T>();
            return found.Length > 0 ? found[0] : null;
        }

        /// <summary>
        /// This object's components first, then each child's, depth first.
        /// </summary>
        public T[] GetComponentsInChildren<T>() where T : class {
            // Inactive children are included, unlike Unity's default, which skips them.
            List<T> found = new List<T>(this.GetComponents<T>());
            for (int i = 0; i < this.transform.childCount; i++) {
                found.AddRange(this.transform.GetChild(i).gameObject.GetComponentsInChildren<T>());
            }
            return found.ToArray();
        }

        public static GameObject[] FindGameObjectsWithTag(string tag) {
            List<GameObject> found = new List<GameObject>();
            foreach (GameObject root in scene) {
                foreach (Transform t in root.GetComponentsInChildren<Transform>()) {
                    // The parents' active flags are not checked. A tag that is not defined gives
                    // an empty array, where Unity throws.
                    if (t.gameObject.active && t.gameObject.tag == tag) {
                        found.Add(t.gameObject);
                    }
                }
            }
            return found.ToArray();
        }

        internal GameObject Copy() {
            GameObject copy = new GameObject(this.name);
            copy.tag = this.tag;
            copy.active = this.active;
            copy.transform.position = this.transform.position;
            copy.transform.rotation = this.transform.rotation;
            foreach (Component component in this.components) {
                if (component is Transform) {
                    continue;
                }
                Component clone = component.Clone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            for (int i = 0; i < this.transform.childCount; i++) {
                this.transform.GetChild(i).gameObject.Copy().transform.SetParent(copy.transform);
            }
            return copy;
        }
    }

    /// <summary>
    /// Positions follow the parent's position; rotations are kept per object.
    /// </summary>
    public class Transform : Component {
        public Quaternion rotation = Quaternion.identity;
        private Vector3 localPosition = new Vector3();
        private Transform parent = null;
        private List<Transform> children = new List<Transform>();

        public Vector3 position {
            // The parent's rotation does not turn the offset, as it does in Unity.
            get { return this.parent == null ? this.localPosition : this.parent.position + this.localPosition; }
            set { this.localPosition = this.parent == null ? value : value - this.parent.position; }
        }

        public Vector3 forward {
            get { return this.rotation * new Vector3(0, 0, 1); }
        }

        public int childCount {
            get { return this.children.Count; }
        }

        public Transform GetChild(int index) {
            return this.children[index];
        }

        /// <summary>
        /// Matches direct children by name only; Unity also takes a path separated by slashes.
        /// </summary>
        public Transform Find(string name) {
            foreach (Transform child in this.children) {
                if (child.name == name) {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// Keeps the world position, as Unity does by default.
        /// </summary>
        public void SetParent(Transform newParent) {
            Vector3 world = this.position;
            if (this.parent != null) {
                this.parent.children.Remove(this);
            }
            this.parent = newParent;
            if (newParent != null) {
                newParent.children.Add(this);
            }
            this.position = world;
        }
    }

    public struct Vector3 {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b) {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3 operator *(Vector3 a, float f) {
            return new Vector3(a.x * f, a.y * f, a.z * f);
        }
    }

    public struct Quaternion {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w) {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity {
            get { return new Quaternion(0, 0, 0, 1); }
        }

        /// <summary>
        /// Degrees; z is applied first, then x, then y, as in Unity.
        /// </summary>
        public static Quaternion Euler(Vector3 euler) {
            return Axis(0, 1, 0, euler.y) * Axis(1, 0, 0, euler.x) * Axis(0, 0, 1, euler.z);
        }

        private static Quaternion Axis(float ax, float ay, float az, float degrees) {
            double half = degrees * Math.PI / 360.0;
            float s = (float)Math.Sin(half);
            return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(half));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v) {
            Quaternion r = q * new Quaternion(v.x, v.y, v.z, 0) * new Quaternion(-q.x, -q.y, -q.z, q.w);
            return new Vector3(r.x, r.y, r.z);
        }
    }

    public struct Color {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a) {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color red {
            get { return new Color(1, 0, 0, 1); }
        }

        public static Color white {
            get { return new Color(1, 1, 1, 1); }
        }
    }

    public class Rigidbody : Component {
        /// <summary>
        /// No physics: setting it moves nothing, unlike Unity.
        /// </summary>
        public Vector3 velocity = new Vector3();
    }

    public class Canvas : Component {
    }

    public class Collision {
        public GameObject gameObject = null;

        public Collision(GameObject other) {
            this.gameObject = other;
        }
    }

    /// <summary>
    /// No sound: a play is written to the console, so a run shows it.
    /// </summary>
    public class AudioSource : Component {
        public void Play() {
            Console.WriteLine("AudioSource: Play: " + this.name);
        }
    }

    /// <summary>
    /// Set by the host for the current frame.
    /// </summary>
    public static class Time {
        public static float deltaTime = 0.0f;
        public static float time = 0.0f;
    }

    public enum KeyCode {
        E,
        J,
        R
    }

    /// <summary>
    /// Set by the host for the current frame: the key and button names down or up in it, and the
    /// axes' values.
    /// </summary>
    public static class Input {
        public static HashSet<string> down = new HashSet<string>();
        public static HashSet<string> up = new HashSet<string>();
        public static Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKeyDown(KeyCode key) {
            return down.Contains(key.ToString());
        }

        public static bool GetKeyUp(KeyCode key) {
            return up.Contains(key.ToString());
        }

        public static bool GetButtonDown(string button) {
            return down.Contains(button);
        }

        /// <summary>
        /// An axis the host has not set reads as 0, where Unity throws for an axis that is not set
        /// up.
        /// </summary>
        public static float GetAxis(string axis) {
            float value = 0.0f;
            axes.TryGetValue(axis, out value);
            return value;
        }
    }

    public static class Application {
        /// <summary>
        /// A player build would close; here the host keeps running.
        /// </summary>
        public static void Quit() {
            Console.WriteLine("Application.Quit");
        }
    }

    public static class Random {
        private static System.Random random = new System.Random();

        public static float Range(float min, float max) {
            // Never returns max, which Unity's float Range can.
            return min + (float)random.NextDouble() * (max - min);
        }
    }
}

namespace UnityEngine.UI {
    public class Image : Component {
        public Color color = Color.white;
        public bool fillCenter = false;
    }

    public class Text : Component {
        public string text = "";
    }
}
