// Stands in for the Unity engine: the members the scripts call, and a frame loop (Engine.Step) for the host.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
  public class SerializeField: System.Attribute { }
  public enum ForceMode { Impulse }
  public enum KeyCode { Escape }

  public record struct Vector3( float x, float y, float z ) {
    public static Vector3 zero => default;
    float magnitude => System.MathF.Sqrt(x * x + y * y + z * z);
    public Vector3 normalized => magnitude > 0 ? this * (1 / magnitude) : zero;
    public static Vector3 operator +( Vector3 a, Vector3 b ) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -( Vector3 a, Vector3 b ) => a + b * -1;
    public static Vector3 operator *( Vector3 a, float f ) => new Vector3(a.x * f, a.y * f, a.z * f);
    public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
  }

  public struct Quaternion { public static Quaternion identity => default; }

  public class Transform {
    public Vector3 position;
    public Transform parent;
  }

  public class Object {
    public GameObject gameObject;
    // A destroyed object compares equal to null.
    static Object Live( Object o ) => o is null || o.gameObject.destroyed ? null : o;
    public static bool operator ==( Object a, Object b ) => ReferenceEquals(Live(a), Live(b));
    public static bool operator !=( Object a, Object b ) => !(a == b);
    public override bool Equals( object o ) => base.Equals(o);
    public override int GetHashCode() => base.GetHashCode();

    /// <summary>
    /// Only the components are copied, with MemberwiseClone, so reference fields are shared with
    /// the original, and child objects are not cloned. Unity clones the whole hierarchy.
    /// </summary>
    public static GameObject Instantiate( GameObject original, Vector3 position, Quaternion rotation, Transform parent = null ) {
      var clone = new GameObject { tag = original.tag };
      clone.transform.position = position;
      clone.transform.parent = parent;
      foreach (var c in original.components) {
        var copy = (Component)c.MemberwiseClone();
        copy.gameObject = clone;
        clone.components.Add(copy);
      }
      Engine.Advance(clone.components, 0, "Awake");
      return clone;
    }

    // Takes effect at the end of the frame.
    public static void Destroy( GameObject obj ) {
      if (obj != null)
        Engine.doomed.Add(obj);
    }
  }

  public class GameObject: Object {
    internal List<Component> components = new();
    internal bool destroyed;
    public string tag;
    public bool activeSelf = true;
    public Transform transform = new();

    // A prefab is not in the scene and gets no messages.
    public GameObject( bool prefab = false ) {
      gameObject = this;
      if (!prefab)
        Engine.scene.Add(this);
    }

    public T AddComponent<T>() where T: Component, new() {
      var c = new T { gameObject = this };
      components.Add(c);
      return c;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public void SetActive( bool value ) => activeSelf = value;
    public bool CompareTag( string value ) => tag == value;
    /// <summary>
    /// A tag that is not defined gives null here, whereas Unity throws.
    /// </summary>
    public static GameObject FindGameObjectWithTag( string value ) => Engine.scene.FirstOrDefault(g => g.activeSelf && g.tag == value);

    public void SendMessage( string methodName, object value = null ) {
      if (activeSelf && !destroyed)
        components.ToList().ForEach(c => c.Call(methodName, value));
    }
  }

  public class Component: Object {
    internal int stage; // 0 new, 1 awake, 2 started
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();

    internal void Call( string methodName, object value = null ) {
      var method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
      method?.Invoke(this, method.GetParameters().Length > 0 ? new[] { value } : null);
    }
  }

  public class MonoBehaviour: Component {
    public void StartCoroutine( IEnumerator routine ) => Engine.Run(this, routine);
  }

  public record WaitForSeconds( float seconds );

  public class Collider: Component { }

  public class Collision { public GameObject gameObject; }

  public class Rigidbody: Component {
    public bool useGravity = true;
    public Vector3 linearVelocity;
    /// <summary>
    /// The mode is ignored and the force is added straight to velocity. This matches Unity's
    /// Impulse only for a mass of 1.
    /// </summary>
    public void AddForce( Vector3 force, ForceMode mode ) => linearVelocity += force;
  }

  public class Animator: Component {
    public string playing;
    public void Play( string stateName ) => playing = stateName;
  }

  // Orthographic: 100 pixels a unit about the screen point (480, 270).
  public class Camera: Component {
    public static Camera main => GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
    static Vector3 centre = new Vector3(480, 270, 0);
    static Vector3 Scale( Vector3 p, float f ) => new Vector3(p.x * f, p.y * f, p.z);
    public Vector3 WorldToScreenPoint( Vector3 p ) => Scale(p - transform.position, 100) + centre;
    public Vector3 ScreenToWorldPoint( Vector3 p ) => Scale(p - centre, 0.01f) + transform.position;
  }

  public static class Time { public static float timeScale = 1; }

  public static class Input {
    public static Vector3 mousePosition;
    public static HashSet<KeyCode> down = new(); // set by the host for one frame
    public static bool GetKeyDown( KeyCode key ) => down.Contains(key);
  }

  public static class Application {
    public static bool isQuitting;
    public static void Quit() => isQuitting = true;
  }

  public static class Random {
    static System.Random random = new();
    public static int Range( int min, int max ) => random.Next(min, max);
    public static float Range( float min, float max ) => min + (float)random.NextDouble() * (max - min);
  }

  // The engine's loop: the host calls Step once a frame.
  public static class Engine {
    public static List<GameObject> scene = new();
    internal static List<GameObject> doomed = new();
    static List<(MonoBehaviour owner, IEnumerator routine, float at)> routines = new();
    static float time;

    internal static IEnumerable<Component> Active() =>
      scene.ToList().SelectMany(g => g.components.ToList()).Where(c => c.gameObject.activeSelf && !c.gameObject.destroyed);

    // Sends the message to the components at that stage, and moves them on.
    internal static void Advance( IEnumerable<Component> components, int stage, string message ) {
      foreach (var c in components.Where(c => c.stage == stage).ToList()) {
        c.stage = System.Math.Min(stage + 1, 2);
        c.Call(message);
      }
    }

    // Runs a routine to its next yield, to resume after WaitForSeconds of scaled time.
    internal static void Run( MonoBehaviour owner, IEnumerator routine ) {
      if (routine.MoveNext())
        routines.Add((owner, routine, time + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
    }

    public static void Step( float seconds ) {
      float dt = seconds * Time.timeScale;
      time += dt;
      Advance(Active(), 0, "Awake");
      Advance(Active(), 1, "Start");
      Advance(Active(), 2, "Update");
      foreach (var r in routines.Where(r => r.at <= time).ToList()) {
        routines.Remove(r);
        if (!r.owner.gameObject.destroyed)
          Run(r.owner, r.routine);
      }
      // Bodies only move by their velocity: there is no gravity, no collision response and no
      // contact messages, unlike Unity's physics.
      foreach (var body in Active().OfType<Rigidbody>())
        body.transform.position += body.linearVelocity * dt;
      Input.down.Clear();
      doomed.ForEach(g => g.destroyed = true);
      scene.RemoveAll(g => g.destroyed);
      doomed.Clear();
    }
  }
}

namespace UnityEngine.UI {
  public class Text: Component { public string text; }
}

namespace UnityEngine.SceneManagement {
  public record struct Scene( string name );

  public static class SceneManager {
    public static List<(string name, System.Action build)> scenes = new(); // set by the host
    static Scene active;

    public static Scene GetActiveScene() => active;
    public static void LoadScene( string sceneName ) => LoadScene(scenes.FindIndex(s => s.name == sceneName));

    // Destroys the scene's objects at once, then builds the next.
    public static void LoadScene( int sceneBuildIndex ) {
      // Unity completes the load in the next frame. Here the old objects are gone, and the new
      // scene is built and awakened, before LoadScene returns.
      Engine.scene.ForEach(g => g.destroyed = true);
      Engine.scene.Clear();
      active = new Scene(scenes[sceneBuildIndex].name);
      scenes[sceneBuildIndex].build();
      Engine.Advance(Engine.Active(), 0, "Awake");
    }
  }
}
