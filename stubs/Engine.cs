// Stand-in for the Unity engine, with only the members that the game's scripts and the start call:
// one scene of objects, a frame loop of 0.02 s, plain physics, touches set by the host, IMGUI that
// records what is drawn, and PlayerPrefs kept in a file in the working folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
#pragma warning disable 660, 661
	public class Object {
		public string name;
		internal bool destroyed;

		// A destroyed object equals null, as in Unity.
		public static bool operator ==(Object a, Object b) => a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);

		// Clones the hierarchy into the scene; references inside it point at the clone.
		public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) {
			var map = new Dictionary<Object, Object>();
			GameObject clone = original.Copy(map);
			foreach (Component c in map.Values.OfType<Component>())
				foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
					if (f.GetValue(c) is Object o && map.TryGetValue(o, out Object n)) f.SetValue(c, n);
					else if (f.GetValue(c) is Object[] a) {
						a = (Object[])a.Clone();
						for (int i = 0; i < a.Length; i++) if (a[i] is not null && map.TryGetValue(a[i], out n)) a[i] = n;
						f.SetValue(c, a);
					}
				}
			clone.name = original.name + "(Clone)";
			clone.transform.position = position;
			clone.transform.rotation = rotation;
			if (Scene.awake) clone.Wake();
			return clone;
		}

		public static void Destroy(Object obj, float t = 0) => Scene.doomed.Add((obj, Time.time + t));
	}

	public class GameObject : Object {
		public readonly Transform transform;
		internal readonly List<Component> components = new List<Component>();
		internal readonly List<GameObject> children = new List<GameObject>();
		bool woken;
		public bool activeSelf { get; private set; } = true;

		public GameObject(string name) {
			this.name = name;
			transform = AddComponent<Transform>();
			Scene.objects.Add(this);
		}

		public static GameObject Find(string name) => Scene.objects.FirstOrDefault(o => o.activeSelf && o.name == name);
		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type);

		public T AddComponent<T>() where T : Component, new() {
			T c = new T { gameObject = this };
			components.Add(c);
			return c;
		}

		// An object in the scene wakes when it is first active after the scene has woken.
		public void SetActive(bool value) {
			activeSelf = value;
			if (value && Scene.awake && Scene.objects.Contains(this)) Wake();
		}

		internal void Wake() {
			if (woken || !activeSelf) return;
			woken = true;
			foreach (MonoBehaviour m in components.OfType<MonoBehaviour>().ToList()) Scene.Send(m, "Awake");
			children.ForEach(c => c.Wake());
		}

		internal GameObject Copy(Dictionary<Object, Object> map) {
			var go = new GameObject(name) { activeSelf = activeSelf };
			map[this] = go;
			map[transform] = go.transform;
			go.transform.position = transform.position;
			go.transform.eulerAngles = transform.eulerAngles;
			foreach (Component c in components.Skip(1)) {
				Component k = c.Clone();
				k.gameObject = go;
				go.components.Add(k);
				map[c] = k;
			}
			foreach (GameObject child in children) go.children.Add(child.Copy(map));
			return go;
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		internal Component Clone() => (Component)MemberwiseClone();
	}

	public class MonoBehaviour : Component {
		internal bool started;
		public static void print(object message) => Debug.Log(message);
	}

	public class Transform : Component {
		public Vector3 position;
		Vector3 euler;

		// Angles read back in 0..360, as in Unity.
		public Vector3 eulerAngles {
			get => euler;
			set => euler = new Vector3((value.x % 360 + 360) % 360, (value.y % 360 + 360) % 360, (value.z % 360 + 360) % 360);
		}
		public Quaternion rotation { get => Quaternion.Euler(euler); set => eulerAngles = value.euler; }
		public void SetParent(Transform parent) => parent.gameObject.children.Add(gameObject);
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
	}

	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
	}

	// Holds the Euler angles it was made from.
	public struct Quaternion {
		internal Vector3 euler;
		public static Quaternion Euler(Vector3 euler) => new Quaternion { euler = euler };
	}

	public struct Rect {
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public struct Touch {
		public Vector2 position, deltaPosition;
		public TouchPhase phase;
		public int fingerId;
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended }
	public enum KeyCode { Escape }

	public static class Input {
		public static Touch[] touches { get; private set; } = new Touch[0];
		public static Vector3 mousePosition { get; private set; }
		static readonly Dictionary<int, Vector2> fingers = new Dictionary<int, Vector2>();
		static readonly HashSet<int> lifted = new HashSet<int>();
		static HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>();
		static bool mouse, mouseHeld, mouseWas;

		// The host's side: finger id is down at screen pixel x,y (origin bottom left) or moves there,
		// a finger is lifted, the left mouse button is held or not, a key is pressed.
		public static void FingerDown(int id, float x, float y) => fingers[id] = new Vector2(x, y);
		public static void FingerUp(int id) => lifted.Add(id);
		public static void Mouse(bool held, float x, float y) { mouse = held; mousePosition = new Vector3(x, y, 0); }
		public static void Key(KeyCode key) => keys.Add(key);

		public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
		public static bool GetMouseButton(int button) => mouseHeld;
		public static bool GetMouseButtonDown(int button) => mouseHeld && !mouseWas;
		public static bool GetMouseButtonUp(int button) => !mouseHeld && mouseWas;

		// Turns what the host set into this frame's input, as a touch screen reports it.
		internal static void Next() {
			var now = new List<Touch>();
			foreach (Touch t in touches.Where(t => t.phase != TouchPhase.Ended)) {
				Vector2 p = fingers[t.fingerId];
				bool up = lifted.Remove(t.fingerId) && fingers.Remove(t.fingerId);
				bool still = p.x == t.position.x && p.y == t.position.y;
				now.Add(new Touch { fingerId = t.fingerId, position = p, deltaPosition = p - t.position,
					phase = up ? TouchPhase.Ended : still ? TouchPhase.Stationary : TouchPhase.Moved });
			}
			foreach (int id in fingers.Keys.Where(id => !now.Any(t => t.fingerId == id)))
				now.Add(new Touch { fingerId = id, position = fingers[id], phase = TouchPhase.Began });
			touches = now.ToArray();
			mouseWas = mouseHeld;
			mouseHeld = mouse;
			keysDown = keys;
			keys = new HashSet<KeyCode>();
		}

		internal static void Clear() {
			touches = new Touch[0];
			fingers.Clear();
			lifted.Clear();
			keys.Clear();
			keysDown.Clear();
			mouse = mouseHeld = mouseWas = false;
		}
	}

	public static class Screen {
		public static int width => 1280;
		public static int height => 800;
	}

	public static class Time {
		internal static int frame;
		public static float time => frame * 0.02f;
	}

	public static class Mathf {
		public static float Floor(float f) => (float)Math.Floor(f);
	}

	public static class Random {
		static readonly System.Random random = new System.Random();
		public static int Range(int min, int max) => random.Next(min, max);
		public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
	}

	public static class Debug {
		public static void Log(object message) => Console.Error.WriteLine(message);
	}

	public static class Application {
		public static bool quitting { get; internal set; }
		public static void Quit() => quitting = true;
	}

	public static class PlayerPrefs {
		const string file = "PlayerPrefs.txt";
		static Dictionary<string, int> ints;
		static Dictionary<string, int> Ints => ints ??= File.Exists(file)
			? File.ReadAllLines(file).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
			: new Dictionary<string, int>();

		public static int GetInt(string key, int defaultValue) => Ints.GetValueOrDefault(key, defaultValue);
		public static void SetInt(string key, int value) {
			Ints[key] = value;
			File.WriteAllLines(file, ints.Select(p => p.Key + "=" + p.Value));
		}
		public static void DeleteAll() {
			ints = new Dictionary<string, int>();
			File.Delete(file);
		}
	}

	public class Texture : Object { }
	public class AudioClip : Object { public float length; }
	public class Material { public Texture mainTexture; }
	public class Renderer : Component { public Material material = new Material(); }
	public class GUIStyle { public int fontSize; }
	public class GUISkin : Object { public GUIStyle label = new GUIStyle(); }

	public static class GUI {
		public static GUISkin skin;
		// What OnGUI drew in this frame: "texture", "label" or "button", its rect, its texture's name or text.
		public static readonly List<(string kind, Rect rect, string what)> drawn = new List<(string, Rect, string)>();

		public static void DrawTexture(Rect rect, Texture image) => drawn.Add(("texture", rect, image.name));
		public static void Label(Rect rect, string text) => drawn.Add(("label", rect, text));

		// True when a touch begins inside the rect; GUI rects measure y from the top.
		public static bool Button(Rect rect, Texture image) {
			drawn.Add(("button", rect, image.name));
			return Input.touches.Any(t => t.phase == TouchPhase.Began && t.position.x >= rect.x && t.position.x < rect.x + rect.width
				&& Screen.height - t.position.y >= rect.y && Screen.height - t.position.y < rect.y + rect.height);
		}
	}

	public class Camera : Component {
		// Looks along +z with a 60 degree field of view across the screen's height.
		public Vector3 WorldToScreenPoint(Vector3 p) {
			Vector3 c = transform.position;
			float d = p.z - c.z, f = Screen.height / 2 / (float)Math.Tan(Math.PI / 6);
			return new Vector3(Screen.width / 2 + (p.x - c.x) / d * f, Screen.height / 2 + (p.y - c.y) / d * f, d);
		}
	}

	// Mass 1, pushed by the forces added since the last physics step and pulled by gravity.
	public class Rigidbody : Component {
		Vector3 velocity, force;
		public void AddForce(Vector3 f) => force = new Vector3(force.x + f.x, force.y + f.y, force.z + f.z);

		internal void Step(float dt) {
			velocity = new Vector3(velocity.x + force.x * dt, velocity.y + (force.y - 9.81f) * dt, velocity.z + force.z * dt);
			force = new Vector3();
			Vector3 p = transform.position;
			transform.position = new Vector3(p.x + velocity.x * dt, p.y + velocity.y * dt, p.z + velocity.z * dt);
		}
	}

	public class Animator : Component {
		public void SetFloat(string name, float value) { }
		public void SetBool(string name, bool value) { }
	}

	public class ParticleSystem : Component {
		public void Emit(int count) { }
	}

	public class AudioSource : Component {
		public AudioClip clip;
		public float volume;
		public bool loop;
		public void Play() => Debug.Log("sound " + clip.name);
	}

	// The host's side: the objects of the one scene and the frame loop.
	public static class Scene {
		public static readonly List<GameObject> objects = new List<GameObject>();
		internal static bool awake;
		internal static readonly List<(Object obj, float time)> doomed = new List<(Object, float)>();

		// Loads the scene anew: no objects, time or input.
		public static void Clear() {
			objects.ForEach(o => o.destroyed = true);
			objects.Clear();
			doomed.Clear();
			GUI.drawn.Clear();
			Input.Clear();
			awake = Application.quitting = false;
			Time.frame = 0;
		}

		// Takes a built hierarchy out of the scene, to serve as a prefab.
		public static GameObject Prefab(GameObject root) {
			Remove(root, false);
			return root;
		}

		// Wakes the active objects in creation order, then gives them focus.
		public static void Wake() {
			awake = true;
			objects.ToList().ForEach(o => o.Wake());
			foreach (MonoBehaviour m in Live()) Send(m, "OnApplicationFocus", true);
		}

		public static void Frame() {
			Input.Next();
			foreach (MonoBehaviour m in Live().Where(m => !m.started)) {
				m.started = true;
				Send(m, "Start");
			}
			foreach (MonoBehaviour m in Live()) Send(m, "FixedUpdate");
			foreach (GameObject o in objects.Where(o => o.activeSelf).ToList()) o.GetComponent<Rigidbody>()?.Step(0.02f);
			foreach (MonoBehaviour m in Live()) Send(m, "Update");
			GUI.drawn.Clear();
			foreach (MonoBehaviour m in Live()) Send(m, "OnGUI");
			foreach (var d in doomed.Where(d => d.time <= Time.time).ToList()) Remove((GameObject)d.obj, true);
			doomed.RemoveAll(d => d.time <= Time.time);
			Time.frame++;
		}

		static List<MonoBehaviour> Live() => objects.Where(o => o.activeSelf).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();

		static void Remove(GameObject go, bool destroy) {
			go.destroyed = destroy;
			objects.Remove(go);
			go.children.ForEach(c => Remove(c, destroy));
		}

		// Calls a message on an active object; an exception is logged and the frame goes on, as in Unity.
		internal static void Send(MonoBehaviour m, string message, params object[] args) {
			if (!m.gameObject.activeSelf || m.gameObject.destroyed) return;
			try {
				m.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(m, args);
			} catch (TargetInvocationException e) {
				Debug.Log(e.InnerException);
			}
		}
	}
}

namespace UnityEngine.UI {
	public class Text : Component {
		public string text;
	}
}
