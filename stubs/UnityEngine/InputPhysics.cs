// Stand-in for Unity 4's UnityEngine: Input (with the host's injection), Screen, Camera (orthographic), Physics2D and 2D colliders. Keeps data, draws nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Delete = 127,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		KeypadEnter = 271, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Home = 278, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, Menu = 319,
		Mouse0 = 323, Mouse1, Mouse2
	}
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public struct Touch
	{
		public int fingerId; public Vector2 position, deltaPosition; public float deltaTime; public int tapCount; public TouchPhase phase;
	}
	public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }

	public static class Input
	{
		struct MouseEvent { public Vector3 pos; public bool down; }
		static readonly Queue<MouseEvent> mouseQueue = new Queue<MouseEvent>();
		static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>(), frameKeys = new HashSet<KeyCode>();
		static bool button, buttonDown, buttonUp;
		public static Vector3 mousePosition { get; private set; }
		public static bool multiTouchEnabled = true;
		public static bool simulateMouseWithTouches = true;
		/// <summary>
		/// Fixed at (0, -1, 0) in this stub, whereas Unity reads the device accelerometer.
		/// </summary>
		public static Vector3 acceleration { get { return new Vector3(0, -1, 0); } }
		/// <summary>
		/// No touch input exists in this stub. touchCount is always 0, touches is empty and
		/// GetTouch throws for any index, whereas Unity reports the active touches on touch
		/// screens.
		/// </summary>
		public static int touchCount { get { return 0; } }
		public static Touch[] touches { get { return new Touch[0]; } }
		public static Touch GetTouch(int index) { throw new IndexOutOfRangeException("Index out of bounds."); }
		public static bool mousePresent { get { return true; } }
		public static bool anyKey { get { return button || frameKeys.Count > 0; } }
		public static bool anyKeyDown { get { return buttonDown || frameKeys.Count > 0; } }
		/// <summary>
		/// Always empty here, whereas Unity returns the characters typed during the frame.
		/// </summary>
		public static string inputString { get { return ""; } }
		public static DeviceOrientation deviceOrientation { get { return DeviceOrientation.Portrait; } }

		/// <summary>
		/// Only button 0 is tracked, so buttons 1 and 2 always read false here; Unity reports all
		/// three mouse buttons.
		/// </summary>
		public static bool GetMouseButton(int b) { return b == 0 && button; }
		public static bool GetMouseButtonDown(int b) { return b == 0 && buttonDown; }
		public static bool GetMouseButtonUp(int b) { return b == 0 && buttonUp; }
		// A simulated key is down, held and released within one frame.
		public static bool GetKey(KeyCode k) { return frameKeys.Contains(k); }
		public static bool GetKeyDown(KeyCode k) { return frameKeys.Contains(k); }
		public static bool GetKeyUp(KeyCode k) { return frameKeys.Contains(k); }
		/// <summary>
		/// The string overloads of GetKey, GetButton and GetAxis ignore the name and report no
		/// input. Unity looks the key or Input Manager entry up and throws ArgumentException for an
		/// unknown name.
		/// </summary>
		public static bool GetKey(string name) { return false; }
		public static bool GetKeyDown(string name) { return false; }
		public static bool GetKeyUp(string name) { return false; }
		public static bool GetButton(string name) { return false; }
		public static bool GetButtonDown(string name) { return false; }
		public static bool GetButtonUp(string name) { return false; }
		public static float GetAxis(string name) { return 0f; }
		public static float GetAxisRaw(string name) { return 0f; }

		// Host injection: each queued mouse event is applied at the start of one frame (a press and its release never share a frame).
		public static void SimulateMouse(Vector3 screenPos, bool down) { lock (mouseQueue) mouseQueue.Enqueue(new MouseEvent { pos = screenPos, down = down }); }
		public static void SimulateKey(KeyCode key) { lock (pendingKeys) pendingKeys.Add(key); }
		public static bool HasPendingInput { get { lock (mouseQueue) return mouseQueue.Count > 0; } }

		internal static void BeginFrame()
		{
			buttonDown = buttonUp = false;
			lock (mouseQueue)
				if (mouseQueue.Count > 0)
				{
					MouseEvent e = mouseQueue.Dequeue();
					mousePosition = e.pos;
					buttonDown = e.down && !button; buttonUp = !e.down && button; button = e.down;
				}
			lock (pendingKeys) { frameKeys.UnionWith(pendingKeys); pendingKeys.Clear(); }
		}
		internal static void EndFrame() { frameKeys.Clear(); }
		internal static void Reset()
		{
			lock (mouseQueue) mouseQueue.Clear();
			lock (pendingKeys) pendingKeys.Clear();
			frameKeys.Clear(); button = buttonDown = buttonUp = false; mousePosition = Vector3.zero;
		}
	}

	public struct Resolution { public int width, height, refreshRate; }

	public static class Screen
	{
		public static int width = 960;
		public static int height = 640;
		public static float dpi = 160f;
		public static bool fullScreen;
		public static int sleepTimeout;
		public static ScreenOrientation orientation = ScreenOrientation.Portrait;
		public static bool autorotateToPortrait, autorotateToPortraitUpsideDown, autorotateToLandscapeLeft, autorotateToLandscapeRight;
		/// <summary>
		/// The refresh rate is fixed at 60 and resolutions lists only this one entry, whereas Unity
		/// reports the display's real modes.
		/// </summary>
		public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
		public static Resolution[] resolutions { get { return new[] { currentResolution }; } }
		public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
	}

	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

	public struct Ray
	{
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
		public Vector3 GetPoint(float d) { return origin + direction * d; }
	}

	// Screen and world points are converted as an orthographic camera does, over the whole screen (rect 0..1).
	public class Camera : Behaviour
	{
		public bool orthographic;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f, farClipPlane = 1000f;
		public float depth;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		public Rect rect = new Rect(0, 0, 1, 1);
		public bool useOcclusionCulling = true;
		public Object targetTexture;
		float aspect_ = -1f;

		public float aspect { get { return aspect_ > 0 ? aspect_ : pixelWidth / pixelHeight; } set { aspect_ = value; } }
		public void ResetAspect() { aspect_ = -1f; }
		public float pixelWidth { get { return Screen.width * rect.width; } }
		public float pixelHeight { get { return Screen.height * rect.height; } }
		public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, pixelWidth, pixelHeight); } }

		public static Camera main
		{
			get
			{
				Camera[] all = allCameras;
				// With no enabled camera tagged MainCamera, this falls back to the lowest-depth
				// enabled camera, where Unity's Camera.main gives null.
				return all.FirstOrDefault(c => c.gameObject.tag == "MainCamera") ?? all.FirstOrDefault();
			}
		}
		/// <summary>
		/// Always returns main here, whereas Unity's Camera.current is the camera being rendered
		/// and null outside rendering.
		/// </summary>
		public static Camera current { get { return main; } }
		public static Camera[] allCameras
		{
			get { return Object.FindObjectsOfType(typeof(Camera)).Cast<Camera>().Where(c => c.enabled).OrderBy(c => c.depth).ToArray(); }
		}
		public static int allCamerasCount { get { return allCameras.Length; } }

		Vector3 ViewToLocal(float vx, float vy, float z)
		{
			float h = orthographicSize, w = h * aspect;
			return new Vector3((vx * 2f - 1f) * w, (vy * 2f - 1f) * h, z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 v) { return transform.localToWorldMatrix.MultiplyPoint(ViewToLocal(v.x, v.y, v.z)); }
		public Vector3 ScreenToViewportPoint(Vector3 p) { Rect r = pixelRect; return new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z); }
		public Vector3 ViewportToScreenPoint(Vector3 v) { Rect r = pixelRect; return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z); }
		public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(ScreenToViewportPoint(p)); }
		public Vector3 WorldToViewportPoint(Vector3 w)
		{
			Vector3 l = transform.worldToLocalMatrix.MultiplyPoint(w);
			float h = orthographicSize, wd = h * aspect;
			return new Vector3((l.x / wd + 1f) * 0.5f, (l.y / h + 1f) * 0.5f, l.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 w) { return ViewportToScreenPoint(WorldToViewportPoint(w)); }
		public Ray ScreenPointToRay(Vector3 p)
		{
			Vector3 o = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
			return new Ray(o, transform.rotation * Vector3.forward);
		}
		public Ray ViewportPointToRay(Vector3 v) { return ScreenPointToRay(ViewportToScreenPoint(v)); }
		/// <summary>
		/// Empty, so nothing is drawn, unlike Unity, which renders the camera's view on this call.
		/// </summary>
		public void Render() { }
	}

	public class Rigidbody2D : Component
	{
		public bool isKinematic;
		public float gravityScale = 1f, mass = 1f;
		public Vector2 velocity;
		public bool fixedAngle;
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger;
		public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }
		internal virtual Vector2 LocalCenter { get { return Vector2.zero; } }
		internal virtual Vector2 LocalSize { get { return Vector2.zero; } }
		internal virtual bool ContainsLocal(Vector2 p) { return false; }
		public Bounds bounds
		{
			get
			{
				Matrix4x4 m = transform.localToWorldMatrix;
				Vector2 c = LocalCenter, h = LocalSize * 0.5f;
				var b = new Bounds(m.MultiplyPoint(new Vector3(c.x - h.x, c.y - h.y, 0)), Vector3.zero);
				b.Encapsulate(m.MultiplyPoint(new Vector3(c.x + h.x, c.y - h.y, 0)));
				b.Encapsulate(m.MultiplyPoint(new Vector3(c.x - h.x, c.y + h.y, 0)));
				b.Encapsulate(m.MultiplyPoint(new Vector3(c.x + h.x, c.y + h.y, 0)));
				return b;
			}
		}
		public bool OverlapPoint(Vector2 point)
		{
			Vector3 l = transform.worldToLocalMatrix.MultiplyPoint(new Vector3(point.x, point.y, transform.position.z));
			return ContainsLocal(l);
		}
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;
		public Vector2 center;
		public Vector2 offset { get { return center; } set { center = value; } }
		internal override Vector2 LocalCenter { get { return center; } }
		internal override Vector2 LocalSize { get { return size; } }
		internal override bool ContainsLocal(Vector2 p)
		{
			return Math.Abs(p.x - center.x) <= size.x * 0.5f && Math.Abs(p.y - center.y) <= size.y * 0.5f;
		}
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;
		public Vector2 center;
		internal override Vector2 LocalCenter { get { return center; } }
		internal override Vector2 LocalSize { get { return new Vector2(radius * 2f, radius * 2f); } }
		internal override bool ContainsLocal(Vector2 p) { return (p - center).sqrMagnitude <= radius * radius; }
	}

	public static class Physics2D
	{
		public const int AllLayers = -1;
		public const int DefaultRaycastLayers = -5;
		public static bool raycastsHitTriggers = true;
		static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
		internal static void Reset() { touching.Clear(); }

		static IEnumerable<Collider2D> Live(int layerMask)
		{
			return Object.FindObjectsOfType(typeof(Collider2D)).Cast<Collider2D>().Where(c => c.enabled && ((1 << c.gameObject.layer) & layerMask) != 0);
		}
		public static Collider2D OverlapPoint(Vector2 point) { return OverlapPoint(point, DefaultRaycastLayers); }
		public static Collider2D OverlapPoint(Vector2 point, int layerMask) { return Live(layerMask).FirstOrDefault(c => c.OverlapPoint(point)); }
		public static Collider2D[] OverlapPointAll(Vector2 point) { return OverlapPointAll(point, DefaultRaycastLayers); }
		public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask) { return Live(layerMask).Where(c => c.OverlapPoint(point)).ToArray(); }

		// Trigger messages between overlapping colliders (world bounds) when one of the pair has a Rigidbody2D and one is a trigger.
		internal static void CheckTriggers()
		{
			var all = Live(AllLayers).ToArray();
			if (all.Length < 2 && touching.Count == 0) return;
			var now = new HashSet<(Collider2D, Collider2D)>();
			var withBody = all.Where(c => c.attachedRigidbody != null).ToArray();
			foreach (Collider2D a in withBody)
			{
				Bounds ba = a.bounds;
				foreach (Collider2D b in all)
				{
					if (a == b || (!a.isTrigger && !b.isTrigger)) continue;
					if (b.attachedRigidbody != null && b.attachedRigidbody == a.attachedRigidbody) continue;
					var key = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
					// Overlap is tested on world-space boxes, so a circle collider counts as its
					// bounding square and two circles touching only at their box corners trigger
					// here. Unity tests the real shapes.
					if (!now.Contains(key) && Intersects2D(ba, b.bounds)) now.Add(key);
				}
			}
			foreach (var p in now) Send(p, touching.Contains(p) ? "OnTriggerStay2D" : "OnTriggerEnter2D");
			foreach (var p in touching) if (!now.Contains(p)) Send(p, "OnTriggerExit2D");
			touching = now;
		}
		static bool Intersects2D(Bounds a, Bounds b)
		{
			return a.min.x <= b.max.x && a.max.x >= b.min.x && a.min.y <= b.max.y && a.max.y >= b.min.y;
		}
		static void Send((Collider2D, Collider2D) p, string msg)
		{
			if (p.Item1 && p.Item1.gameObject) Messages.Send(p.Item1.gameObject, msg, p.Item2);
			if (p.Item2 && p.Item2.gameObject) Messages.Send(p.Item2.gameObject, msg, p.Item1);
		}
	}
}
