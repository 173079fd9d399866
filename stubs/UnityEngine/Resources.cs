// Stand-in for Unity 4's UnityEngine: Resources, TextAsset, the prefab format and Instantiate. Keeps data, draws nothing.
//
// Resources.Load(path, type) reads <AppContext.BaseDirectory>/Resources/:
//   TextAsset       <path>.txt, .json or .bytes
//   GameObject / a component type   <path>.prefab (format below); the loaded prefab is an inert asset (no messages)
//   ScriptableObject types          <path>.asset: a JSON object of serialized fields (a blank instance if missing)
//   art (Texture, Sprite, Font, AudioClip, Material, Mesh, Shader ...)  a blank placeholder named after the path
// Prefab format (the stand-in's own), one node:
//   { "name": "Node", "active": true, "layer": 5, "tag": "Untagged",
//     "localPosition": [x, y, z], "localScale": [x, y, z], "localEulerAngles": [x, y, z],
//     "components": [ { "type": "ZENLANIX.UI.UINode" or "UINode", "enabled": true, "fields": { "id_": "btn_ok", ... } } ],
//     "children": [ <node>, ... ] }
// Field values: numbers, strings, bools; enums by name ("A, B" for flags) or number; Vector2/3/4, Quaternion, Color, Rect
// as arrays [x, y, ...] or objects {"x":..}; arrays and List<T> as JSON arrays; [Serializable] classes as objects;
// "#" is the prefab root and "#Child/Sub" a node below it (the field's type picks the GameObject, Transform or component);
// "@path" is Resources.Load(path, fieldType); an AnimationCurve is an array of keys [time, value(, inTangent, outTangent)].
// Engine components take their properties the same way (e.g. BoxCollider2D "size": [w, h], "isTrigger": true).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		internal string text_; internal byte[] bytes_;
		public string text { get { return text_; } }
		public byte[] bytes { get { return bytes_; } }
		public override string ToString() { return text_; }
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		internal static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }
		internal static void Reset() { cache.Clear(); }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type type)
		{
			string key = path + "|" + type.FullName;
			Object o;
			if (cache.TryGetValue(key, out o) && o) return o;
			o = LoadFrom(p => File.Exists(Path.Combine(Root, p)) ? File.ReadAllBytes(Path.Combine(Root, p)) : null, path, type);
			if (o != null) cache[key] = o;
			return o;
		}
		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
		public static Object[] LoadAll(string path, Type type)
		{
			string dir = Path.Combine(Root, path);
			if (!Directory.Exists(dir)) return new Object[0];
			return Directory.GetFiles(dir).Select(f => Path.GetFileNameWithoutExtension(f)).Distinct()
				.Select(n => Load((path.Length == 0 ? "" : path.TrimEnd('/') + "/") + n, type)).Where(o => o != null).ToArray();
		}
		/// <summary>
		/// Unloading is a no-op in this stub: the asset stays in the load cache and keeps its data,
		/// unlike Unity, which frees the asset's memory so that a later Load reads it again.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }
		/// <summary>
		/// This stub releases nothing and only hands back a fresh AsyncOperation, unlike Unity,
		/// which unloads assets that are no longer referenced.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

		static readonly string[] textExt = { ".txt", ".json", ".bytes", ".xml", ".csv" };

		// Shared by Resources and AssetBundle: read(relativeFile) answers the file's bytes or null.
		internal static Object LoadFrom(Func<string, byte[]> read, string path, Type type)
		{
			byte[] data;
			bool wantsText = type == typeof(TextAsset) || type == typeof(Object);
			if (wantsText)
				foreach (string ext in textExt)
					if ((data = read(path + ext)) != null)
						return new TextAsset { name = Path.GetFileName(path), bytes_ = data, text_ = Prefabs.Text(data) };
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type == typeof(Object))
			{
				if ((data = read(path + ".prefab")) != null)
				{
					GameObject go = Prefabs.Load(Prefabs.Text(data));
					return type == typeof(GameObject) || type == typeof(Object) ? go : go.GetComponent(type);
				}
				return null;
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				// A ScriptableObject type always gets a new instance named after the path, even
				// when no .asset file exists; Unity's Resources.Load gives null for a path with no
				// asset.
				var so = ScriptableObject.CreateInstance(type);
				so.name = Path.GetFileName(path);
				if ((data = read(path + ".asset")) != null) Prefabs.SetFields(so, JObject.Parse(Prefabs.Text(data)), null);
				return so;
			}
			if (type == typeof(TextAsset) || type.IsAbstract || type.IsInterface) return null;
			if (typeof(Object).IsAssignableFrom(type))
			{
				// Any other Object type gets a blank instance named after the path without any
				// file being read, so a missing art asset still loads; Unity's Resources.Load
				// gives null when nothing exists at the path.
				var o = (Object)Activator.CreateInstance(type, true);
				o.name = Path.GetFileName(path);
				return o;
			}
			return null;
		}
	}

	// The prefab loader and Object.Instantiate.
	internal static class Prefabs
	{
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
		const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static string Text(byte[] data)
		{
			string s = System.Text.Encoding.UTF8.GetString(data);
			return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
		}

		public static Type FindType(string name)
		{
			Type t;
			lock (types)
			{
				if (types.TryGetValue(name, out t)) return t;
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				{
					t = a.GetType(name, false);
					if (t != null) break;
				}
				if (t == null)
				{
					var all = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a =>
					{
						try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); }
					}).Where(x => x.Name == name).ToList();
					t = all.FirstOrDefault(x => typeof(Object).IsAssignableFrom(x)) ?? all.FirstOrDefault();
				}
				if (t != null) types[name] = t;
			}
			return t;
		}

		// ---- loading ----
		public static GameObject Load(string json)
		{
			var root = JObject.Parse(json);
			var nodes = new List<KeyValuePair<Component, JObject>>();
			bool was = EngineLoop.loadingAsset;
			EngineLoop.loadingAsset = true;
			GameObject go;
			try { go = Build(root, null, nodes); }
			finally { EngineLoop.loadingAsset = was; }
			foreach (var n in nodes)
			{
				var f = n.Value["fields"] as JObject;
				if (f != null) SetFields(n.Key, f, go);
			}
			return go;
		}
		static GameObject Build(JObject j, Transform parent, List<KeyValuePair<Component, JObject>> nodes)
		{
			var go = new GameObject((string)j["name"] ?? "GameObject", false);
			if (j["active"] != null && !(bool)j["active"]) go.SetActive(false);
			if (j["layer"] != null) go.layer = (int)j["layer"];
			if (j["tag"] != null) go.tag = (string)j["tag"];
			Transform t = go.transform;
			if (parent != null) t.SetParent(parent, false);
			if (j["localPosition"] != null) t.localPosition = (Vector3)Convert(j["localPosition"], typeof(Vector3), null, null);
			if (j["localScale"] != null) t.localScale = (Vector3)Convert(j["localScale"], typeof(Vector3), null, null);
			if (j["localEulerAngles"] != null) t.localEulerAngles = (Vector3)Convert(j["localEulerAngles"], typeof(Vector3), null, null);
			var comps = j["components"] as JArray;
			if (comps != null)
				foreach (JObject cj in comps)
				{
					string tn = (string)cj["type"];
					Type type = FindType(tn);
					if (type == null || !typeof(Component).IsAssignableFrom(type)) { Debug.LogError("prefab " + go.name + ": unknown component type " + tn); continue; }
					Component c = type == typeof(Transform) ? go.transform : (Component)Activator.CreateInstance(type, true);
					c.go = go;
					if (c != go.transform) go.components.Add(c);
					nodes.Add(new KeyValuePair<Component, JObject>(c, cj));
					if (cj["enabled"] != null && c is Behaviour) ((Behaviour)c).enabled = (bool)cj["enabled"];
				}
			var kids = j["children"] as JArray;
			if (kids != null) foreach (JObject k in kids) Build(k, t, nodes);
			return go;
		}

		internal static void SetFields(object target, JObject fields, GameObject root)
		{
			foreach (var p in fields.Properties())
			{
				FieldInfo f = FindField(target.GetType(), p.Name);
				if (f != null) { f.SetValue(target, Convert(p.Value, f.FieldType, root, target)); continue; }
				PropertyInfo pi = target.GetType().GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (pi != null && pi.CanWrite) { pi.SetValue(target, Convert(p.Value, pi.PropertyType, root, target)); continue; }
				Debug.LogError("prefab: " + target.GetType().Name + " has no field " + p.Name);
			}
		}
		static FieldInfo FindField(Type t, string name)
		{
			for (; t != null; t = t.BaseType) { FieldInfo f = t.GetField(name, Inst); if (f != null) return f; }
			return null;
		}

		static object Convert(JToken v, Type t, GameObject root, object owner)
		{
			if (v == null || v.Type == JTokenType.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (typeof(JToken).IsAssignableFrom(t)) return v.DeepClone();
			if (v.Type == JTokenType.String && typeof(Object).IsAssignableFrom(t))
			{
				string s = (string)v;
				if (s.StartsWith("@")) return Resources.Load(s.Substring(1), t);
				if (s.StartsWith("#") && root != null)
				{
					Transform n = s.Length == 1 ? root.transform : root.transform.Find(s.Substring(1).TrimStart('/'));
					if (n == null) { Debug.LogError("prefab " + root.name + ": no node " + s); return null; }
					if (t == typeof(GameObject) || t == typeof(Object)) return n.gameObject;
					return n.gameObject.GetComponent(t);
				}
			}
			if (t.IsEnum) return v.Type == JTokenType.String ? Enum.Parse(t, (string)v, true) : Enum.ToObject(t, (long)v);
			if (t == typeof(string)) return v.Type == JTokenType.String ? (string)v : v.ToString(Newtonsoft.Json.Formatting.None);
			if (t.IsPrimitive || t == typeof(decimal)) return v.ToObject(t);
			if (t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Vector4) || t == typeof(Quaternion) || t == typeof(Color) || t == typeof(Rect))
			{
				float[] a = Floats(v, t == typeof(Color) ? new[] { "r", "g", "b", "a" } : t == typeof(Rect) ? new[] { "x", "y", "width", "height" } : new[] { "x", "y", "z", "w" });
				if (t == typeof(Vector2)) return new Vector2(a[0], a[1]);
				if (t == typeof(Vector3)) return new Vector3(a[0], a[1], a[2]);
				if (t == typeof(Vector4)) return new Vector4(a[0], a[1], a[2], a[3]);
				if (t == typeof(Quaternion)) return v is JArray && ((JArray)v).Count == 3 ? Quaternion.Euler(a[0], a[1], a[2]) : new Quaternion(a[0], a[1], a[2], a[3]);
				if (t == typeof(Color)) return new Color(a[0], a[1], a[2], v is JArray && ((JArray)v).Count == 3 ? 1f : a[3]);
				return new Rect(a[0], a[1], a[2], a[3]);
			}
			if (t == typeof(Keyframe) && v is JArray)
			{
				float[] k = Floats(v, null);
				return new Keyframe(k[0], k[1], k[2], k[3]);
			}
			if (t == typeof(AnimationCurve) && v is JArray) return new AnimationCurve((Keyframe[])Convert(v, typeof(Keyframe[]), root, owner));
			if (t.IsArray)
			{
				var items = ((JArray)v).Select(x => Convert(x, t.GetElementType(), root, owner)).ToArray();
				Array arr = Array.CreateInstance(t.GetElementType(), items.Length);
				for (int i = 0; i < items.Length; i++) arr.SetValue(items[i], i);
				return arr;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(t);
				foreach (JToken x in (JArray)v) list.Add(Convert(x, t.GetGenericArguments()[0], root, owner));
				return list;
			}
			if (v is JObject && !typeof(Object).IsAssignableFrom(t))
			{
				object o = Activator.CreateInstance(t, true);
				SetFields(o, (JObject)v, root);
				return o;
			}
			return v.ToObject(t);
		}
		static float[] Floats(JToken v, string[] names)
		{
			var r = new float[4];
			if (v is JArray) { var a = (JArray)v; for (int i = 0; i < a.Count && i < 4; i++) r[i] = (float)a[i]; }
			else for (int i = 0; i < 4; i++) r[i] = v[names[i]] == null ? 0f : (float)v[names[i]];
			return r;
		}

		// ---- Instantiate: deep copy of a tree, references to objects inside the tree are remapped ----
		public static Object Instantiate(Object original)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original is GameObject ? (GameObject)original : original is Component ? ((Component)original).go : null;
			if (src == null)
			{
				var copy = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, copy, new Dictionary<object, object>(), 0);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>();
			GameObject clone = CloneTree(src, null, map);
			foreach (var kv in map.ToArray())
				if (kv.Key is Component && !(kv.Key is Transform)) CopyFields(kv.Key, kv.Value, map, 0);
			clone.name = src.name + "(Clone)";
			clone.transform.localPosition = src.transform.position;
			clone.transform.localRotation = src.transform.rotation;
			MakeLive(clone);
			EngineLoop.Refresh(clone, true);
			return (Object)map[original];
		}
		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map)
		{
			var go = new GameObject(src.name, false) { layer = src.layer, tag = src.tag, hideFlags = src.hideFlags };
			if (!src.activeSelf) go.SetActive(false);
			map[src] = go; map[src.transform] = go.transform;
			Transform t = go.transform;
			if (parent != null) t.SetParent(parent, false);
			t.localPosition = src.transform.localPosition; t.localRotation = src.transform.localRotation; t.localScale = src.transform.localScale;
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.go = go;
				go.components.Add(n);
				map[c] = n;
			}
			foreach (Transform ch in src.transform.children) CloneTree(ch.go, t, map);
			return go;
		}
		static void MakeLive(GameObject go)
		{
			go.live = true;
			EngineLoop.objects.Add(go);
			foreach (Transform ch in go.transform.children) MakeLive(ch.go);
		}

		static bool Serialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsLiteral) return false;
			if (f.DeclaringType.Assembly == typeof(Object).Assembly) return true;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
		}
		static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
		{
			for (Type t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Inst))
					if (Serialized(f) && f.Name != "name_" && !typeof(Delegate).IsAssignableFrom(f.FieldType))
					{
						object v = f.GetValue(src);
						if (Copyable(v, depth)) f.SetValue(dst, CopyValue(v, map, depth));
					}
		}
		static bool Copyable(object v, int depth)
		{
			if (v == null || v is Object || v is string || v.GetType().IsValueType || v is Array) return true;
			Type t = v.GetType();
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return true;
			return t.IsDefined(typeof(SerializableAttribute), false) && depth < 7 && (t.Namespace ?? "").Split('.')[0] != "System";
		}
		static object CopyValue(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null || v is string) return v;
			if (v is Object) { object m; return map.TryGetValue(v, out m) ? m : v; }
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum) return v;
			if (t.IsValueType) { if (t.Assembly == typeof(Object).Assembly) return v; object b = Activator.CreateInstance(t); CopyFields(v, b, map, depth + 1); return b; }
			if (v is Array)
			{
				var a = (Array)v;
				Array r = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return r;
			}
			if (v is IList && t.IsGenericType)
			{
				var r = (IList)Activator.CreateInstance(t);
				foreach (object x in (IList)v) r.Add(CopyValue(x, map, depth + 1));
				return r;
			}
			object o = Activator.CreateInstance(t, true);
			CopyFields(v, o, map, depth + 1);
			return o;
		}
	}
}
