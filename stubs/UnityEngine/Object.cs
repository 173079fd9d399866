// Stand-in for Unity 4's UnityEngine: object model (Object, GameObject, Component, Transform, MonoBehaviour). Keeps data, draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	[Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 4, NotEditable = 8, HideAndDontSave = 13 }
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public RequireComponent(Type t) { } }

	public class Object
	{
		static int nextId = 1;
		[NonSerialized] readonly int id = System.Threading.Interlocked.Increment(ref nextId);
		[NonSerialized] internal bool destroyed;
		[NonSerialized] internal bool dontDestroyOnLoad;
		string name_;
		public HideFlags hideFlags;

		public virtual string name { get { return name_; } set { name_ = value; } }
		public int GetInstanceID() { return id; }
		public override string ToString() { return (name ?? "") + " (" + GetType().FullName + ")"; }
		public override bool Equals(object o) { return o is Object ? this == (Object)o : (o == null && destroyed); }
		public override int GetHashCode() { return id; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			if (ReferenceEquals(a, b)) return true;
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return false;
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static Object Instantiate(Object original) { return Prefabs.Instantiate(original); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object o = Prefabs.Instantiate(original);
			Transform t = o is GameObject ? ((GameObject)o).transform : o is Component ? ((Component)o).transform : null;
			if (t != null) { t.position = position; t.rotation = rotation; }
			return o;
		}
		public static T Instantiate<T>(T original) where T : Object { return (T)Prefabs.Instantiate(original); }
		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if (!IsNull(obj)) EngineLoop.QueueDestroy(obj, t); }
		public static void DestroyImmediate(Object obj) { EngineLoop.DestroyNow(obj); }
		/// <summary>
		/// The allowDestroyingAssets flag is ignored in this stub; Unity refuses to destroy an
		/// asset unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { EngineLoop.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object target)
		{
			if (IsNull(target)) return;
			target.dontDestroyOnLoad = true;
			if (target is Component) ((Component)target).gameObject.transform.root.gameObject.dontDestroyOnLoad = true;
			if (target is GameObject) ((GameObject)target).transform.root.gameObject.dontDestroyOnLoad = true;
		}
		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object[] FindObjectsOfType(Type type)
		{
			var list = new List<Object>();
			foreach (GameObject go in EngineLoop.objects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) list.Add(go);
				foreach (Component c in go.components) if (type.IsInstanceOfType(c)) list.Add(c);
			}
			return list.ToArray();
		}
	}

	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Activator.CreateInstance(type, true); }
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject go;
		[NonSerialized] internal bool awoken, enabledCalled, started;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go == null ? null : go.transform; } }
		public override string name { get { return go == null ? base.name : go.name; } set { if (go != null) go.name = value; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Collider2D collider2D { get { return GetComponent<Collider2D>(); } }
		public Rigidbody2D rigidbody2D { get { return GetComponent<Rigidbody2D>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }

		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public Component GetComponent(string type) { return go.GetComponent(type); }
		public T[] GetComponents<T>() { return go.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
		public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
		public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }
		public void SendMessage(string methodName) { go.SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { go.SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { go.SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { go.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName, object value, SendMessageOptions options) { go.BroadcastMessage(methodName, value, options); }
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { go.SendMessageUpwards(methodName, value, options); }
	}

	public class Behaviour : Component
	{
		bool enabled_ = true;
		public bool enabled
		{
			get { return enabled_; }
			set { if (enabled_ == value) return; enabled_ = value; if (go != null) EngineLoop.Refresh(go, false); }
		}
		public bool isActiveAndEnabled { get { return enabled_ && go != null && go.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		public bool useGUILayout = true;
		public void Invoke(string methodName, float time) { EngineLoop.AddInvoke(this, methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { EngineLoop.AddInvoke(this, methodName, time, repeatRate); }
		public void CancelInvoke() { EngineLoop.invokes.RemoveAll(i => i.owner == (object)this); }
		public void CancelInvoke(string methodName) { EngineLoop.invokes.RemoveAll(i => i.owner == (object)this && i.method == methodName); }
		public bool IsInvoking() { return EngineLoop.invokes.Exists(i => i.owner == (object)this); }
		public bool IsInvoking(string methodName) { return EngineLoop.invokes.Exists(i => i.owner == (object)this && i.method == methodName); }
		public Coroutine StartCoroutine(IEnumerator routine) { return EngineLoop.StartCoroutine(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Messages.Find(GetType(), methodName, value, true);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			var e = m.Invoke(this, m.GetParameters().Length == 0 ? null : new object[] { value }) as IEnumerator;
			return EngineLoop.StartCoroutine(this, e, methodName);
		}
		public void StopCoroutine(string methodName) { EngineLoop.StopCoroutines(this, methodName); }
		public void StopCoroutine(IEnumerator routine) { foreach (var c in EngineLoop.coroutines) if (c.owner == this && c.stack.Count > 0 && c.stack.ToArray().Last() == routine) c.done = true; }
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
		public void StopAllCoroutines() { EngineLoop.StopCoroutines(this, null); }
		public static void print(object message) { Debug.Log(message); }
	}

	public class GameObject : Object
	{
		[NonSerialized] internal List<Component> components = new List<Component>();
		[NonSerialized] internal bool live;
		bool activeSelf_ = true;
		public int layer;
		/// <summary>
		/// Any string is accepted as a tag in this stub; Unity throws when a tag that is not
		/// defined in the project is assigned.
		/// </summary>
		public string tag = "Untagged";
		public Transform transform;

		public GameObject() : this(null) { }
		public GameObject(string name) : this(name, !EngineLoop.loadingAsset) { }
		public GameObject(string name, params Type[] components) : this(name) { foreach (Type t in components) AddComponent(t); }
		internal GameObject(string name, bool live)
		{
			this.name = name ?? "New Game Object";
			transform = new Transform();
			transform.go = this;
			components.Add(transform);
			if (live) { this.live = true; EngineLoop.objects.Add(this); }
		}

		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeSelf_; } }
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
		public bool activeInHierarchy
		{
			get { for (Transform t = transform; t != null; t = t.parent) if (!t.go.activeSelf_) return false; return true; }
		}
		public void SetActive(bool value)
		{
			if (activeSelf_ == value) return;
			activeSelf_ = value;
			EngineLoop.Refresh(this, true);
		}
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider2D collider2D { get { return GetComponent<Collider2D>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Rigidbody2D rigidbody2D { get { return GetComponent<Rigidbody2D>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			if (type == typeof(Transform)) return transform;
			// RequireComponent attributes are not read in this stub, so no required components get
			// added alongside; Unity adds them automatically.
			var c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			if (live) EngineLoop.Activate(c);
			return c;
		}
		public Component AddComponent(string className) { return AddComponent(Prefabs.FindType(className)); }

		public Component GetComponent(Type type) { foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c; return null; }
		public Component GetComponent(string type) { Type t = Prefabs.FindType(type); return t == null ? null : GetComponent(t); }
		public T GetComponent<T>() { foreach (Component c in components) if (!c.destroyed && c is T) return (T)(object)c; return default(T); }
		public T[] GetComponents<T>() { return components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray(); }
		public Component[] GetComponents(Type type) { return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray(); }
		public T GetComponentInChildren<T>()
		{
			if (!activeInHierarchy) return default(T);
			T r = GetComponent<T>();
			if (r != null) return r;
			foreach (Transform ch in transform.children) { r = ch.go.GetComponentInChildren<T>(); if (r != null) return r; }
			return default(T);
		}
		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parent) { T r = t.go.GetComponent<T>(); if (r != null) return r; }
			return default(T);
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			if (includeInactive || activeInHierarchy) Collect(this, includeInactive, list);
			return list.ToArray();
		}
		static void Collect<T>(GameObject g, bool inactive, List<T> list)
		{
			if (!inactive && !g.activeSelf_) return;
			foreach (Component c in g.components) if (!c.destroyed && c is T) list.Add((T)(object)c);
			foreach (Transform ch in g.transform.children.ToArray()) Collect(ch.go, inactive, list);
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Messages.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
		{
			bool any = false;
			foreach (Transform t in GetComponentsInChildren<Transform>()) any |= Messages.Send(t.go, methodName, value);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			bool any = false;
			for (Transform t = transform; t != null; t = t.parent) any |= Messages.Send(t.go, methodName, value);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessageUpwards " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string[] parts = name.TrimStart('/').Split('/');
				foreach (GameObject root in EngineLoop.objects.ToArray())
				{
					if (root.destroyed || root.transform.parent != null || root.name != parts[0]) continue;
					Transform t = root.transform;
					for (int i = 1; i < parts.Length && t != null; i++) t = t.Find(parts[i]);
					if (t != null && t.go.activeInHierarchy) return t.go;
				}
				return null;
			}
			foreach (GameObject g in EngineLoop.objects.ToArray()) if (!g.destroyed && g.name == name && g.activeInHierarchy) return g;
			return null;
		}
		/// <summary>
		/// An undefined tag simply finds nothing in this stub, whereas Unity throws for a tag not
		/// defined in the project.
		/// </summary>
		public static GameObject FindWithTag(string tag) { return EngineLoop.objects.FirstOrDefault(g => !g.destroyed && g.tag == tag && g.activeInHierarchy); }
	}

	public class Transform : Component, IEnumerable
	{
		Vector3 localPosition_;
		Quaternion localRotation_ = Quaternion.identity;
		Vector3 localScale_ = Vector3.one;
		[NonSerialized] Transform parent_;
		[NonSerialized] internal List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get { return localPosition_; } set { localPosition_ = value; } }
		public Quaternion localRotation { get { return localRotation_; } set { localRotation_ = value; } }
		public Vector3 localScale { get { return localScale_; } set { localScale_ = value; } }
		public Vector3 localEulerAngles { get { return localRotation_.eulerAngles; } set { localRotation_ = Quaternion.Euler(value); } }

		public Transform parent
		{
			get { return parent_; }
			set { SetParent(value, true); }
		}
		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (ReferenceEquals(p, parent_)) return;
			Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
			if (parent_ != null) parent_.children.Remove(this);
			parent_ = p;
			if (p != null) p.children.Add(this);
			if (worldPositionStays)
			{
				position = pos; rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScale_ = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			if (go.live) EngineLoop.Refresh(go, true);
		}
		static float Div(float a, float b) { return b == 0f ? a : a / b; }

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 m = Matrix4x4.TRS(localPosition_, localRotation_, localScale_);
				return parent_ == null ? m : parent_.localToWorldMatrix * m;
			}
		}
		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }
		public Vector3 position
		{
			get { return parent_ == null ? localPosition_ : parent_.localToWorldMatrix.MultiplyPoint(localPosition_); }
			set { localPosition_ = parent_ == null ? value : parent_.worldToLocalMatrix.MultiplyPoint(value); }
		}
		public Quaternion rotation
		{
			get { return parent_ == null ? localRotation_ : parent_.rotation * localRotation_; }
			set { localRotation_ = parent_ == null ? value : Quaternion.Inverse(parent_.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return parent_ == null ? localScale_ : Vector3.Scale(parent_.lossyScale, localScale_); } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Transform root { get { Transform t = this; while (t.parent_ != null) t = t.parent_; return t; } }
		public int childCount { get { return children.Count; } }
		public int GetChildCount() { return children.Count; }
		/// <summary>
		/// An out-of-range index throws the List's ArgumentOutOfRangeException here; Unity throws
		/// its own out-of-bounds exception instead.
		/// </summary>
		public Transform GetChild(int index) { return children[index]; }
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				t = t.children.FirstOrDefault(c => c.go.name == part);
				if (t == null) return null;
			}
			return t;
		}
		public Transform FindChild(string name) { return Find(name); }
		public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.parent_) if (t == p) return true; return false; }
		public void DetachChildren() { foreach (Transform c in children.ToArray()) c.parent = null; }
		public int GetSiblingIndex() { return parent_ == null ? 0 : parent_.children.IndexOf(this); }
		public void SetAsLastSibling() { if (parent_ != null) { parent_.children.Remove(this); parent_.children.Add(this); } }
		public void SetAsFirstSibling() { if (parent_ != null) { parent_.children.Remove(this); parent_.children.Insert(0, this); } }
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 d = worldPosition - position;
			if (d.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(d, worldUp);
		}
		public void LookAt(Transform target) { LookAt(target.position); }
		/// <summary>
		/// Moves by localRotation * t in the parent's space, so a scaled parent stretches the step;
		/// Unity's Translate moves by the world direction and ignores parent scale.
		/// </summary>
		public void Translate(Vector3 t) { localPosition_ += localRotation_ * t; }
		public void Rotate(Vector3 euler) { localRotation_ = localRotation_ * Quaternion.Euler(euler); }
		public Vector3 TransformPoint(Vector3 p) { return localToWorldMatrix.MultiplyPoint(p); }
		public Vector3 InverseTransformPoint(Vector3 p) { return worldToLocalMatrix.MultiplyPoint(p); }
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
	}

	// Finds and calls script messages by name: private allowed, the most derived declaration wins.
	internal static class Messages
	{
		static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static MethodInfo[] Candidates(Type type, string name)
		{
			MethodInfo[] r;
			lock (cache)
			{
				if (cache.TryGetValue((type, name), out r)) return r;
				var list = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(Flags))
						if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition
							&& !list.Exists(x => SameSig(x, m))) list.Add(m);
				cache[(type, name)] = r = list.ToArray();
			}
			return r;
		}
		static bool SameSig(MethodInfo a, MethodInfo b)
		{
			var pa = a.GetParameters(); var pb = b.GetParameters();
			return pa.Length == pb.Length && (pa.Length == 0 || pa[0].ParameterType == pb[0].ParameterType);
		}
		public static MethodInfo Find(Type type, string name, object arg, bool withArg)
		{
			MethodInfo zero = null;
			foreach (MethodInfo m in Candidates(type, name))
			{
				var ps = m.GetParameters();
				if (ps.Length == 0) { if (zero == null) zero = m; continue; }
				if (!withArg) continue;
				Type pt = ps[0].ParameterType;
				if (arg == null ? !pt.IsValueType : pt.IsInstanceOfType(arg)) return m;
			}
			return zero;
		}
		public static bool Has(Type type, string name) { return Find(type, name, null, false) != null; }

		// Calls a message; an exception is logged as Unity does and the caller goes on.
		public static object Call(Object target, MethodInfo m, object arg)
		{
			try { return m.Invoke(target, m.GetParameters().Length == 0 ? null : new object[] { arg }); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			return null;
		}
		public static bool Call(Component c, string name) { return CallWith(c, name, null, false); }
		public static bool CallWith(Component c, string name, object arg, bool withArg)
		{
			if (!(c is MonoBehaviour)) return false;
			MethodInfo m = Find(c.GetType(), name, arg, withArg);
			if (m == null) return false;
			Call(c, m, arg);
			return true;
		}
		public static bool Send(GameObject go, string name, object arg)
		{
			bool any = false;
			foreach (Component c in go.components.ToArray())
			{
				if (c.destroyed || !(c is MonoBehaviour)) continue;
				any |= CallWith(c, name, arg, true);
			}
			return any;
		}
	}
}
