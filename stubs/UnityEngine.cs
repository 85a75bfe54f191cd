// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.SceneManagement), which
// can't run here: no renderer, no physics engine, no sound. Only the members the game calls, plus
// Engine.Frame for the host. It is no part of the game.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Android {
}

namespace UnityEngine {
  public class Object {
    public string name { get; set; }
    internal static List<GameObject> All = new List<GameObject>();

    public static GameObject Instantiate(GameObject original) {
      var map = new Dictionary<Object, Object>();
      var copy = CloneTree(original, map);
      // Each component is made anew; its public fields are copied, pointing into the copy.
      foreach (var pair in map) {
        if (!(pair.Key is Component)) continue;
        foreach (var f in pair.Key.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
          var value = f.GetValue(pair.Key);
          if (value is Object o && map.ContainsKey(o)) value = map[o];
          f.SetValue(pair.Value, value);
        }
      }
      return copy;
    }

    static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map) {
      // The copy keeps the source's name, while Unity appends "(Clone)" to an instantiated
      // object's name.
      var go = new GameObject(source.name) {tag = source.tag};
      go.SetActive(source.activeSelf);
      map[source] = go;
      foreach (var c in source.Components)
        map[c] = c.GetType() == typeof(Transform) ? go.transform : go.AddComponent(c.GetType());
      foreach (Transform child in source.transform)
        CloneTree(child.gameObject, map).transform.SetParent(go.transform);
      return go;
    }

    public static GameObject Instantiate(GameObject original, Transform parent) {
      var copy = Instantiate(original);
      copy.transform.SetParent(parent);
      return copy;
    }

    /// <summary>
    /// The rotation argument is ignored here, while Unity applies it to the copy.
    /// </summary>
    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) {
      var copy = Instantiate(original);
      copy.transform.position = position;
      return copy;
    }

    /// <summary>
    /// The object leaves All and is marked destroyed at once, while Unity delays destruction until
    /// the end of the frame.
    /// </summary>
    public static void Destroy(GameObject o) {
      foreach (Transform child in o.transform) Destroy(child.gameObject);
      o.transform.SetParent(null);
      o.Destroyed = true;
      All.Remove(o);
    }

    public static T FindObjectOfType<T>() where T : Object {
      return (T) FindObjectOfType(typeof(T));
    }

    public static Object FindObjectOfType(Type type) {
      return All.Where(g => g.activeInHierarchy).SelectMany(g => g.Components).FirstOrDefault(type.IsInstanceOfType);
    }
  }

  public class GameObject : Object {
    internal List<Component> Components = new List<Component>();
    internal bool Destroyed;
    public string tag = "Untagged";
    public Transform transform { get; private set; }
    public bool activeSelf { get; private set; } = true;

    public bool activeInHierarchy {
      get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
    }

    public GameObject(string name) {
      this.name = name;
      AddComponent<Transform>();
      All.Add(this);
    }

    /// <summary>
    /// Only the flag changes and no OnEnable or OnDisable is sent, unlike Unity.
    /// </summary>
    public void SetActive(bool value) {
      activeSelf = value;
    }

    public bool CompareTag(string value) {
      return tag == value;
    }

    public T AddComponent<T>() where T : Component {
      return (T) AddComponent(typeof(T));
    }

    public Component AddComponent(Type type) {
      var c = (Component) Activator.CreateInstance(type);
      c.gameObject = this;
      if (c is Transform t) {
        // A RectTransform takes the place of the plain Transform, as in Unity.
        Components.Remove(transform);
        transform = t;
      }
      Components.Add(c);
      return c;
    }

    public T GetComponent<T>() {
      return Components.OfType<T>().FirstOrDefault();
    }

    /// <summary>
    /// Only an exact name matches here, while Unity also accepts a slash-separated path.
    /// </summary>
    public static GameObject Find(string name) {
      return All.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
    }

    public static GameObject[] FindGameObjectsWithTag(string tag) {
      return All.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
    }

    public static GameObject FindGameObjectWithTag(string tag) {
      return FindGameObjectsWithTag(tag).FirstOrDefault();
    }
  }

  public class Component : Object {
    public GameObject gameObject { get; internal set; }
    public Transform transform { get { return gameObject.transform; } }

    public T GetComponent<T>() {
      return gameObject.GetComponent<T>();
    }
  }

  public class Behaviour : Component {
    public bool enabled = true;
  }

  public class MonoBehaviour : Behaviour {
    internal bool Started;

    public Coroutine StartCoroutine(IEnumerator routine) {
      var c = new Coroutine {Owner = this};
      c.Stack.Push(routine);
      // Runs at once up to its first yield, as Unity does.
      if (Engine.Step(c)) Engine.Coroutines.Add(c);
      return c;
    }
  }

  public class Coroutine {
    internal MonoBehaviour Owner;
    internal Stack<IEnumerator> Stack = new Stack<IEnumerator>();
    internal float WaitUntil;
  }

  public class WaitForSeconds {
    internal float Seconds;

    public WaitForSeconds(float seconds) {
      Seconds = seconds;
    }
  }

  public class AsyncOperation {
    public bool isDone;
  }

  public class Transform : Component, IEnumerable {
    internal List<Transform> Children = new List<Transform>();
    // A child does not follow its parent: positions are world positions.
    public Vector3 position;
    public Vector3 localScale = Vector3.one;
    public Transform parent { get; private set; }

    public void SetParent(Transform newParent) {
      if (parent != null) parent.Children.Remove(this);
      parent = newParent;
      if (parent != null) parent.Children.Add(this);
    }

    public void SetAsLastSibling() {
      SetParent(parent);
    }

    public Transform GetChild(int index) {
      return Children[index];
    }

    public IEnumerator GetEnumerator() {
      return Children.ToList().GetEnumerator();
    }
  }

  public class RectTransform : Transform {
    public Vector2 anchoredPosition;
    public Vector2 sizeDelta;

    /// <summary>
    /// Corners are placed around position with the pivot at the centre, ignoring pivot, rotation
    /// and scale, unlike Unity.
    /// </summary>
    public void GetWorldCorners(Vector3[] corners) {
      var half = new Vector3(sizeDelta.x / 2, sizeDelta.y / 2, 0);
      corners[0] = position - half;
      corners[1] = new Vector3(position.x - half.x, position.y + half.y, position.z);
      corners[2] = position + half;
      corners[3] = new Vector3(position.x + half.x, position.y - half.y, position.z);
    }
  }

  public class Camera : Behaviour {
    public float orthographicSize = 5f;

    public static Camera main {
      // Any active Camera is returned, while Unity returns the first enabled camera tagged
      // MainCamera.
      get { return FindObjectOfType<Camera>(); }
    }

    // One screen pixel is one world unit.
    public Vector3 ScreenToWorldPoint(Vector3 position) {
      return position;
    }

    public Vector3 WorldToScreenPoint(Vector3 position) {
      return position;
    }
  }

  public class Collider2D : Behaviour {
  }

  public class BoxCollider2D : Collider2D {
    public Vector2 size = new Vector2(1, 1);

    internal bool Holds(Vector2 point) {
      var p = transform.position;
      return Math.Abs(point.x - p.x) <= size.x / 2 && Math.Abs(point.y - p.y) <= size.y / 2;
    }
  }

  public struct RaycastHit2D {
    public Collider2D collider;
    public Transform transform { get { return collider.transform; } }
  }

  public static class Physics2D {
    /// <summary>
    /// The direction is ignored and only enabled box colliders containing the origin are returned,
    /// in All order rather than by distance as in Unity.
    /// </summary>
    public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) {
      return Object.All.Where(g => g.activeInHierarchy).SelectMany(g => g.Components.OfType<BoxCollider2D>())
              .Where(c => c.enabled && c.Holds(origin)).Select(c => new RaycastHit2D {collider = c}).ToArray();
    }
  }

  public class Renderer : Component {
    public int sortingOrder;
    public string sortingLayerName = "default";
  }

  public class SpriteRenderer : Renderer {
    public Sprite sprite;
    public Color color = Color.white;
  }

  // A named blank placeholder for missing art.
  public class Sprite : Object {
    public Sprite(string name) {
      this.name = name;
    }
  }

  public class AudioSource : Behaviour {
    /// <summary>
    /// Empty here, while Unity plays the source's clip.
    /// </summary>
    public void Play() {
    }
  }

  public struct Vector2 {
    public float x, y;
    public static Vector2 zero { get { return new Vector2(0, 0); } }

    public Vector2(float x, float y) {
      this.x = x;
      this.y = y;
    }

    public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
    public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
  }

  public struct Vector3 {
    public float x, y, z;
    public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
    public static Vector3 one { get { return new Vector3(1, 1, 1); } }

    public Vector3(float x, float y, float z = 0f) {
      this.x = x;
      this.y = y;
      this.z = z;
    }

    public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
    public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }

    /// <summary>
    /// t is not clamped here, while Unity clamps it to 0..1.
    /// </summary>
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) {
      return a + (b - a) * t;
    }

    public override string ToString() {
      // Only x and y are printed, while Unity also prints z.
      return string.Format("({0:0.00}, {1:0.00})", x, y);
    }
  }

  public struct Quaternion {
    /// <summary>
    /// All four components are zero here, while Unity's identity has w = 1.
    /// </summary>
    public static Quaternion identity { get { return new Quaternion(); } }
  }

  public struct Color {
    public float r, g, b, a;
    public static Color white { get { return new Color(1, 1, 1, 1); } }

    public Color(float r, float g, float b, float a) {
      this.r = r;
      this.g = g;
      this.b = b;
      this.a = a;
    }

    /// <summary>
    /// t is not clamped here, while Unity clamps it to 0..1.
    /// </summary>
    public static Color Lerp(Color x, Color y, float t) {
      return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
    }
  }

  public struct Rect {
    public float xMin, yMin, xMax, yMax;

    public Rect(float x, float y, float width, float height) {
      xMin = x;
      yMin = y;
      xMax = x + width;
      yMax = y + height;
    }

    public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) {
    }
  }

  public static class Mathf {
    public static int FloorToInt(float f) { return (int) Math.Floor(f); }
    public static int RoundToInt(float f) { return (int) Math.Round(f); }
  }

  public static class Random {
    static System.Random _random = new System.Random();

    public static void InitState(int seed) {
      _random = new System.Random(seed);
    }

    public static int Range(int min, int max) {
      return _random.Next(min, max);
    }

    public static float Range(float min, float max) {
      return min + (float) _random.NextDouble() * (max - min);
    }
  }

  public static class Time {
    public static float deltaTime;
    public static float time;
  }

  public static class Input {
    public static Vector3 mousePosition;
    // The host's finger: set between frames.
    public static bool pressed;
    static bool _wasPressed;
    internal static bool Down, Up;

    internal static void Frame() {
      Down = pressed && !_wasPressed;
      Up = !pressed && _wasPressed;
      _wasPressed = pressed;
    }

    /// <summary>
    /// The button argument is ignored, so every button reads the same state, unlike Unity.
    /// </summary>
    public static bool GetMouseButtonDown(int button) {
      return Down;
    }
  }

  public static class Debug {
    public static void Log(object message) { Console.WriteLine(message); }
    public static void LogError(object message) { Console.Error.WriteLine(message); }
    public static void LogFormat(string format, params object[] args) { Console.WriteLine(format, args); }
  }

  public static class Application {
    public static string dataPath = Path.Combine(Directory.GetCurrentDirectory(), "Assets");
    public static string persistentDataPath = Path.Combine(Directory.GetCurrentDirectory(), "Saves");
  }

  public enum SystemLanguage {
    English, French, German, Spanish, Italian, Portuguese, Russian, Chinese, Japanese, Korean
  }

  /// <summary>The engine's frame, which the host advances.</summary>
  public static class Engine {
    internal static List<Coroutine> Coroutines = new List<Coroutine>();
    static GameObject _mouseTarget;

    public static void Frame(float deltaTime) {
      Time.deltaTime = deltaTime;
      Time.time += deltaTime;
      Input.Frame();
      SendMouseEvents();
      var behaviours = Behaviours();
      foreach (var b in behaviours.Where(b => !b.Started && Alive(b))) {
        b.Started = true;
        if (Send(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
      }
      foreach (var b in behaviours) if (Alive(b)) Send(b, "Update");
      foreach (var c in Coroutines.ToList())
        if (!Alive(c.Owner)) Coroutines.Remove(c);
        else if (Time.time >= c.WaitUntil && !Step(c)) Coroutines.Remove(c);
      DG.Tweening.DOTween.Step(deltaTime);
    }

    public static void SendToAll(string method, params object[] args) {
      foreach (var b in Behaviours()) Send(b, method, args);
    }

    internal static void Clear() {
      foreach (var g in Object.All.ToList()) Object.Destroy(g);
      Coroutines.Clear();
      DG.Tweening.DOTween.Active.Clear();
    }

    static List<MonoBehaviour> Behaviours() {
      return Object.All.SelectMany(g => g.Components).OfType<MonoBehaviour>().Where(Alive).ToList();
    }

    static bool Alive(MonoBehaviour b) {
      return !b.gameObject.Destroyed && b.enabled && b.gameObject.activeInHierarchy;
    }

    static object Send(MonoBehaviour b, string method, params object[] args) {
      var m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
      return m == null ? null : m.Invoke(b, args);
    }

    static void SendMouseEvents() {
      if (Camera.main == null) return;
      var point = Camera.main.ScreenToWorldPoint(Input.mousePosition);
      if (Input.Down) {
        var hits = Physics2D.RaycastAll(point, Vector2.zero);
        _mouseTarget = hits.Length > 0 ? hits[0].collider.gameObject : null;
        Send(_mouseTarget, "OnMouseDown");
      } else if (Input.Up) {
        Send(_mouseTarget, "OnMouseUp");
        _mouseTarget = null;
      } else if (Input.pressed) {
        Send(_mouseTarget, "OnMouseDrag");
      }
    }

    static void Send(GameObject target, string method) {
      if (target == null || target.Destroyed) return;
      foreach (var b in target.Components.OfType<MonoBehaviour>().Where(Alive).ToList()) Send(b, method);
    }

    internal static bool Step(Coroutine c) {
      while (c.Stack.Count > 0) {
        var top = c.Stack.Peek();
        if (!top.MoveNext()) {
          c.Stack.Pop();
          continue;
        }
        if (top.Current is IEnumerator nested) {
          c.Stack.Push(nested);
          continue;
        }
        if (top.Current is WaitForSeconds wait) c.WaitUntil = Time.time + wait.Seconds;
        return true;
      }
      return false;
    }
  }
}

namespace UnityEngine.UI {
  public class Text : Behaviour {
    public string text = "";
  }

  public class Image : Behaviour {
    public Sprite sprite;
    public Color color = Color.white;
    public float fillAmount = 1f;
  }

  public class Button : Behaviour {
  }

  public class ScrollRect : Behaviour {
    public bool vertical = true;
  }
}

namespace UnityEngine.SceneManagement {
  public static class SceneManager {
    static Dictionary<string, Action> _builders = new Dictionary<string, Action>();

    /// <summary>The host registers what each scene holds.</summary>
    public static void Register(string name, Action build) {
      _builders[name] = build;
    }

    /// <summary>
    /// The scene is built at once and isDone is true on return, while Unity loads over later
    /// frames.
    /// </summary>
    public static AsyncOperation LoadSceneAsync(string name) {
      Engine.Clear();
      _builders[name]();
      return new AsyncOperation {isDone = true};
    }
  }
}
