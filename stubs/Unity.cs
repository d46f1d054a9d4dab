// Stand-in for the Unity engine (UnityEngine, UnityEngine.SceneManagement): the object hierarchy, components, math and
// colour types, time, input, raycasts and textures that the mod calls. No renderer and no physics: objects hold state.
using System;
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    public class Object
    {
        private bool _destroyed;

        public string name { get; set; }

        internal virtual bool IsAlive => !_destroyed;

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool aGone = a is null || !a.IsAlive, bGone = b is null || !b.IsAlive;
            return aGone || bGone ? aGone && bGone : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// This stub destroys the object at once and leaves a destroyed component in its
        /// GameObject's list, so GetComponent can still return it (comparing equal to null), unlike
        /// Unity, which delays destruction to the end of the frame and removes the component.
        /// </summary>
        public static void Destroy(Object obj) => obj?.OnDestroy();

        internal virtual void OnDestroy() => _destroyed = true;

        /// <summary>
        /// The copy keeps the original's name here, unlike Unity, which appends "(Clone)" to an
        /// instantiated object's name.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var copy = original.Clone();
            copy.transform.SetParent(parent, false);
            return copy;
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> _components = new();
        private bool _active = true;

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
        }

        public Transform transform { get; private set; }

        public int layer { get; set; }

        public bool activeSelf => _active;

        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => _active = value;

        public T AddComponent<T>() where T : Component, new() => Attach(new T());

        public T GetComponent<T>() where T : Component => _components.OfType<T>().FirstOrDefault();

        private T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            if (component is Transform newTransform)
            {
                // A RectTransform replaces the plain Transform and takes over its parent and children.
                if (transform != null)
                {
                    newTransform.TakeOver(transform);
                    _components.Remove(transform);
                }
                transform = newTransform;
            }
            _components.Add(component);
            component.Awake();
            return component;
        }

        internal GameObject Clone()
        {
            var copy = new GameObject(name) { _active = _active, layer = layer };
            foreach (var component in _components)
            {
                copy.Attach(component.CloneComponent());
            }
            foreach (var child in transform.Children)
            {
                child.gameObject.Clone().transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        internal override void OnDestroy()
        {
            base.OnDestroy();
            transform.SetParent(null, false);
            foreach (var child in transform.Children.ToArray())
            {
                child.gameObject.OnDestroy();
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        internal override bool IsAlive => base.IsAlive && gameObject.IsAlive;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        protected internal virtual void Awake()
        {
        }

        internal virtual Component CloneComponent() => (Component)MemberwiseClone();
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        private List<Transform> _children = new();

        public Transform parent { get; private set; }

        public int childCount => _children.Count;

        internal IReadOnlyList<Transform> Children => _children;

        public Vector3 localScale { get; set; } = new(1, 1, 1);

        /// <summary>
        /// In this stub localRotation and localEulerAngles are separate values that Rotate and the
        /// setters never sync, unlike Unity, where both describe the same rotation.
        /// </summary>
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 localEulerAngles { get; set; }

        public Transform GetChild(int index) => _children[index];

        /// <summary>
        /// worldPositionStays is ignored and no local position, rotation or scale changes, unlike
        /// Unity, which adjusts them to keep the world transform when it is true.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?._children.Remove(this);
            parent = newParent;
            newParent?._children.Add(this);
        }

        /// <summary>Follows a path such as "Mask/Image" through the named children.</summary>
        public Transform Find(string path)
        {
            var current = this;
            foreach (var part in path.Split('/'))
            {
                current = current._children.FirstOrDefault(child => child.gameObject.name == part);
                if (current == null) return null;
            }
            return current;
        }

        public void Rotate(float x, float y, float z)
        {
            var angles = localEulerAngles;
            localEulerAngles = new Vector3(angles.x + x, angles.y + y, angles.z + z);
        }

        internal void TakeOver(Transform old)
        {
            parent = old.parent;
            _children = old._children;
            _children.ForEach(child => child.parent = this);
            if (parent != null) parent._children[parent._children.IndexOf(old)] = this;
        }

        internal override Component CloneComponent()
        {
            var copy = (Transform)base.CloneComponent();
            copy.parent = null;
            copy._children = new();
            return copy;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
        public Vector2 pivot { get; set; } = new(0.5f, 0.5f);
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
    }

    public class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases()
        {
        }
    }

    public class Camera : Behaviour
    {
        // The ray carries the screen point in its origin; Physics.Raycast tests it against screen rects.
        public Ray ScreenPointToRay(Vector3 position) => new(position, new Vector3(0, 0, 1));
    }

    public class Collider : Component
    {
        internal static readonly List<Collider> All = new();

        /// <summary>The area of the screen that this collider covers.</summary>
        public Rect screenRect { get; set; }

        protected internal override void Awake() => All.Add(this);
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        /// <summary>
        /// maxDistance is ignored and the first matching collider in creation order wins, unlike
        /// Unity, which returns the nearest hit within the distance.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            Collider.All.RemoveAll(collider => collider == null);
            var point = new Vector2(ray.origin.x, ray.origin.y);
            var hit = Collider.All.FirstOrDefault(collider => collider.gameObject.activeInHierarchy
                && (layerMask & (1 << collider.gameObject.layer)) != 0
                && collider.screenRect.Contains(point));
            hitInfo = new RaycastHit { collider = hit };
            return hit != null;
        }
    }

    public static class LayerMask
    {
        private static readonly string[] s_layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Overlay" };

        public static int NameToLayer(string layerName) => Array.IndexOf(s_layers, layerName);
    }

    public static class Input
    {
        private static readonly HashSet<int> s_pressed = new();

        public static Vector3 mousePosition { get; set; }

        public static bool GetMouseButtonDown(int button) => s_pressed.Contains(button);

        /// <summary>The host presses a mouse button; it reads as down for the next frame.</summary>
        public static void PressMouseButton(int button) => s_pressed.Add(button);

        internal static void EndFrame() => s_pressed.Clear();
    }

    public static class Time
    {
        public static float time { get; internal set; }

        public static float deltaTime { get; internal set; }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float Until;

        public WaitForSeconds(float seconds) => Until = Time.time + seconds;
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) => (this.x, this.y) = (x, y);

        public static Vector2 zero => new(0, 0);
        public static Vector2 one => new(1, 1);

        public static float Distance(Vector2 a, Vector2 b) => MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public static Quaternion identity => new() { w = 1 };
    }

    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction) => (this.origin, this.direction) = (origin, direction);

        public Vector3 origin { get; }
        public Vector3 direction { get; }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) => (this.x, this.y, this.width, this.height) = (x, y, width, height);

        public bool Contains(Vector2 point) => point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) => (this.r, this.g, this.b, this.a) = (r, g, b, a);

        public static Color white => new(1, 1, 1, 1);
        public static Color clear => new(0, 0, 0, 0);
        public static Color red => new(1, 0, 0, 1);

        public static Color Lerp(Color from, Color to, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            return new(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t, from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
        }

        public static implicit operator Color(Color32 c) => new(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a) => (this.r, this.g, this.b, this.a) = (r, g, b, a);
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);
        public static float Sin(float f) => MathF.Sin(f);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static int FloorToInt(float f) => (int)MathF.Floor(f);
    }

    public enum TextAnchor { UpperCenter, MiddleLeft, MiddleCenter, MiddleRight }

    public enum FontStyle { Normal, Bold }

    public enum TextureFormat { RGBA32 }

    public enum FilterMode { Point, Bilinear }

    public enum TextureWrapMode { Repeat, Clamp }

    public class Font : Object
    {
    }

    public static class Resources
    {
        public static T GetBuiltinResource<T>(string path) where T : Object, new() => new() { name = path };
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height) => (this.width, this.height) = (width, height);

        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height)
        {
        }

        public int width { get; internal set; }
        public int height { get; internal set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        internal Color[] Pixels { get; private set; }

        public void SetPixels(Color[] colors) => Pixels = colors;

        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// pivot and pixelsPerUnit are ignored here, unlike Unity, which stores them on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new() { texture = texture, rect = rect };
    }

    public static class ImageConversion
    {
        private static readonly byte[] s_pngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        /// <summary>Takes the size from a PNG's IHDR header; anything else is refused and leaves the texture as it was.</summary>
        public static bool LoadImage(Texture2D texture, Il2CppStructArray<byte> data)
        {
            var bytes = data.Items;
            if (bytes.Length < 24 || !bytes.Take(8).SequenceEqual(s_pngSignature)) return false;
            // Only the PNG size is read here and Pixels is left unchanged, unlike Unity, which
            // decodes the pixel data and also accepts JPG.
            texture.width = (bytes[16] << 24) | (bytes[17] << 16) | (bytes[18] << 8) | bytes[19];
            texture.height = (bytes[20] << 24) | (bytes[21] << 16) | (bytes[22] << 8) | bytes[23];
            return true;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static event Action<int, string> sceneLoaded;

        internal static void RaiseSceneLoaded(int buildIndex, string sceneName) => sceneLoaded?.Invoke(buildIndex, sceneName);
    }
}
