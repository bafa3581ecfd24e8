// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI): only what the game calls; nothing is drawn, and a camera's frame is a pixel buffer that the engine's part paints.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine {
	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
		public static bool operator ==(Vector2 a, Vector2 b) => Vector3.SqrMagnitude((Vector3)a - b) < 9.99999944E-11f;
		public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 right => new Vector3(1, 0, 0);
		public static Vector3 left => new Vector3(-1, 0, 0);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static bool operator ==(Vector3 a, Vector3 b) => SqrMagnitude(a - b) < 9.99999944E-11f;
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
		public static float SqrMagnitude(Vector3 v) => v.x * v.x + v.y * v.y + v.z * v.z;
		public static float Distance(Vector3 a, Vector3 b) => MathF.Sqrt(SqrMagnitude(a - b));
	}

	public struct Quaternion {
		public static Quaternion identity => new Quaternion();
	}

	public struct Rect {
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public struct Color {
		public float r, g, b, a;
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color clear => new Color(0, 0, 0, 0);
		/// <summary>
		/// The comparison is exact per channel here; Unity's Color == allows a tiny tolerance, as
		/// Vector3's does.
		/// </summary>
		public static bool operator ==(Color x, Color y) => x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
		public static bool operator !=(Color x, Color y) => !(x == y);
	}

	public struct Color32 {
		public byte r, g, b, a;
		public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
	}

	public class Object {
		internal bool destroyed;
		public virtual string name { get; set; }
		public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
		public static bool operator ==(Object a, Object b) => !a || !b ? !a && !b : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);

		/// <summary>
		/// Destruction is immediate here, with OnDestroy sent at once; Unity defers it until after
		/// the current update.
		/// </summary>
		public static void Destroy(Object o) {
			o.destroyed = true;
			if (o is GameObject g) {
				g.SendMessage("OnDestroy");
				g.transform.parent = null;
				foreach (var c in g.components) c.destroyed = true;
				foreach (var t in g.transform.children.ToArray()) Destroy(t.gameObject);
			}
		}

		public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) {
			var copy = original.Copy();
			copy.name += "(Clone)";
			copy.transform.position = position;
			return copy;
		}
	}

	public class GameObject : Object {
		public string tag = "Untagged";
		public bool activeSelf { get; private set; } = true;
		public readonly Transform transform;
		internal readonly List<Component> components = new List<Component>();

		public GameObject(string name) { this.name = name; transform = AddComponent<Transform>(); }
		/// <summary>
		/// Only the flag changes here; unlike Unity, children, components and OnEnable/OnDisable
		/// are untouched.
		/// </summary>
		public void SetActive(bool value) { activeSelf = value; }
		public T AddComponent<T>() where T : Component, new() => Attach(new T());
		public T GetComponent<T>() { foreach (var c in components) if (c is T t) return t; return default; }

		/// <summary>
		/// A missing method is skipped silently, whereas Unity's default requires a receiver and
		/// logs an error.
		/// </summary>
		public void SendMessage(string methodName) {
			foreach (var c in components.ToArray())
				c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);
		}

		T Attach<T>(T c) where T : Component { components.Add(c); c.gameObject = this; return c; }

		internal GameObject Copy() {
			var g = new GameObject(name) { tag = tag, activeSelf = activeSelf };
			g.transform.localPosition = transform.localPosition;
			g.transform.localScale = transform.localScale;
			// Components are shallow member copies, so their references into the copied hierarchy
			// still point at the original, whereas Unity remaps them to the clone.
			foreach (var c in components) if (!(c is Transform)) g.Attach(c.Clone());
			foreach (Transform t in transform) t.gameObject.Copy().transform.parent = g.transform;
			return g;
		}
	}

	public class Component : Object {
		public GameObject gameObject;
		public Transform transform => gameObject.transform;
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		internal Component Clone() => (Component)MemberwiseClone();
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour { }

	// Keeps its local position when its parent is set.
	public class Transform : Component, IEnumerable {
		public Vector3 localPosition, localScale = new Vector3(1, 1, 1);
		internal readonly List<Transform> children = new List<Transform>();
		Transform up;

		/// <summary>
		/// Unity's parent setter keeps the world position instead.
		/// </summary>
		public Transform parent { get => up; set { up?.children.Remove(this); up = value; value?.children.Add(this); } }
		public Vector3 position { get => up ? up.TransformPoint(localPosition) : localPosition; set => localPosition = up ? up.InverseTransformPoint(value) : value; }
		public Transform GetChild(int index) => children[index];
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

		/// <summary>
		/// There is no rotation: only scale and offset apply, whereas Unity's TransformPoint also
		/// rotates.
		/// </summary>
		public Vector3 TransformPoint(Vector3 p) {
			p = localPosition + new Vector3(p.x * localScale.x, p.y * localScale.y, p.z * localScale.z);
			return up ? up.TransformPoint(p) : p;
		}

		public Vector3 InverseTransformPoint(Vector3 p) {
			p = (up ? up.InverseTransformPoint(p) : p) - localPosition;
			return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
		}
	}

	// An orthographic camera looking down +z from its position.
	public class Camera : Behaviour {
		static readonly List<Camera> cameras = new List<Camera>();
		public static Camera current;
		public float orthographicSize = 5;
		public int pixelWidth, pixelHeight;
		public Color[] frame;

		public Camera() { cameras.Add(this); }
		public static Camera main => cameras.Find(c => c && c.enabled && c.gameObject.tag == "MainCamera");
		public static Camera[] allCameras => cameras.FindAll(c => c && c.enabled).ToArray();

		public Vector3 WorldToScreenPoint(Vector3 p) {
			float scale = pixelHeight / (2 * orthographicSize);
			p -= transform.position;
			return new Vector3(p.x * scale + pixelWidth / 2f, p.y * scale + pixelHeight / 2f, p.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 p) {
			float scale = pixelHeight / (2 * orthographicSize);
			return transform.position + new Vector3((p.x - pixelWidth / 2f) / scale, (p.y - pixelHeight / 2f) / scale, p.z);
		}
	}

	public class Texture2D : Object {
		readonly int width, height;
		readonly Color[] pixels;

		public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }

		/// <summary>
		/// Reads Camera.current's pixel buffer; Unity reads the active render target.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) {
			var cam = Camera.current;
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					pixels[(destY + y) * width + destX + x] = cam.frame[((int)source.y + y) * cam.pixelWidth + (int)source.x + x];
		}

		/// <summary>
		/// This always clamps; Unity clamps or repeats depending on the texture's wrap mode.
		/// </summary>
		public Color GetPixel(int x, int y) => pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
	}

	public class SpriteRenderer : Component {
		public int sortingOrder;
		public Color color = new Color(1, 1, 1, 1);
	}

	public class AudioSource : Behaviour {
		public int plays;
		public void Play() { plays++; }
	}

	public class CanvasGroup : Component {
		public float alpha = 1;
		public bool interactable = true, blocksRaycasts = true;
	}

	public static class Resources {
		public static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
		public static Object Load(string path) => assets.TryGetValue(path, out var asset) ? asset : null;
		public static void UnloadUnusedAssets() { }
	}

	public enum SystemLanguage { English, Unknown }

	public static class Application {
		public static SystemLanguage systemLanguage => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "en" ? SystemLanguage.English : SystemLanguage.Unknown;
	}
}

namespace UnityEngine.UI {
	public class VertexHelper {
		public readonly List<Vector3> vertices = new List<Vector3>();
		public void Clear() { vertices.Clear(); }
	}

	public class Graphic : MonoBehaviour {
		Color tint = new Color(1, 1, 1, 1);
		public bool dirty;
		public readonly VertexHelper mesh = new VertexHelper();

		/// <summary>
		/// This marks the graphic dirty on every set, even with an unchanged colour; Unity skips an
		/// unchanged value.
		/// </summary>
		public Color color { get => tint; set { tint = value; SetMaterialDirty(); SetVerticesDirty(); } }
		public virtual void SetMaterialDirty() { dirty = true; }
		public virtual void SetVerticesDirty() { dirty = true; }

		protected virtual void OnPopulateMesh(VertexHelper vh) {
			vh.Clear();
			vh.vertices.AddRange(new Vector3[] { Vector3.zero, new Vector2(0, 1), new Vector2(1, 1), Vector3.right });
		}

		// The canvas's rebuild of this graphic's mesh.
		public void Rebuild() { OnPopulateMesh(mesh); dirty = false; }
	}

	public class Image : Graphic { }

	public class Text : Graphic {
		public string text;
	}

	public class Button : Behaviour {
		public bool interactable = true;
	}
}
