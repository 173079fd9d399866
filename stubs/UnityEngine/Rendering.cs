// Stand-in for Unity 4's UnityEngine: rendering, text, audio, animation and debug-GUI types. Keeps data, draws nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum SpriteAlignment { Center, TopLeft, TopCenter, TopRight, LeftCenter, RightCenter, BottomLeft, BottomCenter, BottomRight, Custom }
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
	public enum FogMode { Linear = 1, Exponential, ExponentialSquared }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum TextAlignment { Left, Center, Right }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum TextureFormat { Alpha8 = 1, ARGB4444, RGB24, RGBA32, ARGB32 }
	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	public class Shader : Object
	{
		/// <summary>
		/// Returns a new shader for any name, even an unknown one; Unity's Shader.Find returns null
		/// when no shader has that name.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
		public static int PropertyToID(string name) { return name.GetHashCode(); }
		public int renderQueue = 2000;
	}

	public class Texture : Object
	{
		public int width, height;
		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode;
		public int anisoLevel = 1;
	}

	public class Texture2D : Texture
	{
		public Texture2D() { width = height = 2; }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
		public TextureFormat format = TextureFormat.RGBA32;
		/// <summary>
		/// Reports success for any non-empty bytes without decoding them, and width and height stay
		/// unchanged; Unity decodes PNG or JPG data and resizes the texture to the image.
		/// </summary>
		public bool LoadImage(byte[] data) { return data != null && data.Length > 0; }
		public void Apply() { }
		/// <summary>
		/// Pixels are not stored in this stub: SetPixel is dropped, GetPixel always gives clear and
		/// EncodeToPNG an empty array, unlike Unity.
		/// </summary>
		public void SetPixel(int x, int y, Color c) { }
		public Color GetPixel(int x, int y) { return Color.clear; }
		public byte[] EncodeToPNG() { return new byte[0]; }
		public void Resize(int w, int h) { width = w; height = h; }
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
	}

	public class Sprite : Object
	{
		public Texture2D texture = new Texture2D(2, 2);
		public Rect rect = new Rect(0, 0, 2, 2);
		public Rect textureRect = new Rect(0, 0, 2, 2);
		public Bounds bounds = new Bounds(Vector3.zero, new Vector3(0.02f, 0.02f, 0f));
		public Vector2 pivot;
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			var s = new Sprite { texture = texture, rect = rect, textureRect = rect, pivot = pivot };
			s.bounds = new Bounds(new Vector3((0.5f - pivot.x) * rect.width, (0.5f - pivot.y) * rect.height) / pixelsPerUnit, new Vector3(rect.width, rect.height) / pixelsPerUnit);
			return s;
		}
	}

	public class Material : Object
	{
		public Shader shader;
		public Texture mainTexture;
		public Color color = Color.white;
		public Vector2 mainTextureOffset, mainTextureScale = Vector2.one;
		public int renderQueue = 2000;
		readonly Dictionary<string, object> props = new Dictionary<string, object>();
		public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; }
		public Material(Material source) { CopyPropertiesFromMaterial(source); shader = source.shader; name = source.name; }
		public Material() { }
		public void CopyPropertiesFromMaterial(Material m)
		{
			mainTexture = m.mainTexture; color = m.color; mainTextureOffset = m.mainTextureOffset; mainTextureScale = m.mainTextureScale;
			foreach (var kv in m.props) props[kv.Key] = kv.Value;
		}
		/// <summary>
		/// Answers true for every name; Unity answers from the properties the material's shader
		/// declares.
		/// </summary>
		public bool HasProperty(string name) { return true; }
		public void SetTexture(string name, Texture t) { if (name == "_MainTex") mainTexture = t; else props[name] = t; }
		public Texture GetTexture(string name) { return name == "_MainTex" ? mainTexture : Get<Texture>(name); }
		public void SetColor(string name, Color c) { if (name == "_Color") color = c; else props[name] = c; }
		public Color GetColor(string name) { return name == "_Color" ? color : Get<Color>(name); }
		public void SetFloat(string name, float f) { props[name] = f; }
		public float GetFloat(string name) { return Get<float>(name); }
		public void SetVector(string name, Vector4 v) { props[name] = v; }
		public Vector4 GetVector(string name) { return Get<Vector4>(name); }
		T Get<T>(string name) { object v; return props.TryGetValue(name, out v) && v is T ? (T)v : default(T); }
	}

	public sealed class MaterialPropertyBlock
	{
		readonly Dictionary<string, object> props = new Dictionary<string, object>();
		public void Clear() { props.Clear(); }
		public void AddTexture(string name, Texture value) { props[name] = value; }
		public void AddVector(string name, Vector4 value) { props[name] = value; }
		public void AddColor(string name, Color value) { props[name] = value; }
		public void AddFloat(string name, float value) { props[name] = value; }
		public void SetTexture(string name, Texture value) { props[name] = value; }
		public void SetVector(string name, Vector4 value) { props[name] = value; }
		public void SetColor(string name, Color value) { props[name] = value; }
		public void SetFloat(string name, float value) { props[name] = value; }
		public Texture GetTexture(string name) { object v; return props.TryGetValue(name, out v) ? v as Texture : null; }
		public Vector4 GetVector(string name) { object v; return props.TryGetValue(name, out v) && v is Vector4 ? (Vector4)v : Vector4.zero; }
		public float GetFloat(string name) { object v; return props.TryGetValue(name, out v) && v is float ? (float)v : 0f; }
		internal MaterialPropertyBlock Copy() { var b = new MaterialPropertyBlock(); foreach (var kv in props) b.props[kv.Key] = kv.Value; return b; }
	}

	public class Renderer : Component
	{
		bool enabled_ = true;
		Material[] materials_ = new Material[0];
		MaterialPropertyBlock block;
		public bool enabled { get { return enabled_; } set { enabled_ = value; } }
		public bool isVisible { get { return enabled_ && gameObject.activeInHierarchy; } }
		public int sortingOrder, sortingLayerID;
		public string sortingLayerName = "Default";
		public bool castShadows, receiveShadows;
		public Material sharedMaterial { get { return materials_.Length > 0 ? materials_[0] : null; } set { materials_ = value == null ? new Material[0] : new[] { value }; } }
		public Material[] sharedMaterials { get { return materials_; } set { materials_ = value ?? new Material[0]; } }
		// Unity hands out a per-renderer copy of the shared material on first access.
		public Material material
		{
			get
			{
				Material m = sharedMaterial;
				if (m != null && !m.name.EndsWith(" (Instance)")) { m = new Material(m) { name = m.name + " (Instance)" }; sharedMaterial = m; }
				return m;
			}
			set { sharedMaterial = value; }
		}
		public Material[] materials { get { return materials_; } set { materials_ = value ?? new Material[0]; } }
		/// <summary>
		/// A zero-size box at the position, whereas Unity's bounds enclose the rendered mesh or
		/// sprite.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		public void SetPropertyBlock(MaterialPropertyBlock properties) { block = properties == null ? null : properties.Copy(); }
		/// <summary>
		/// Leaves dest untouched; Unity copies the renderer's stored block into dest.
		/// </summary>
		public void GetPropertyBlock(MaterialPropertyBlock dest) { }
		public MaterialPropertyBlock propertyBlock { get { return block; } }
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh; }

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0], uv2 = new Vector2[0];
		public Color[] colors = new Color[0];
		public Color32[] colors32 = new Color32[0];
		public Vector3[] normals = new Vector3[0];
		public Vector4[] tangents = new Vector4[0];
		public int[] triangles = new int[0];
		public Bounds bounds;
		public int subMeshCount = 1;
		public int vertexCount { get { return vertices.Length; } }
		/// <summary>
		/// Leaves normals, tangents and uv2 in place; Unity's Clear empties all vertex data.
		/// </summary>
		public void Clear() { vertices = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; colors32 = new Color32[0]; triangles = new int[0]; }
		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			var b = new Bounds(vertices[0], Vector3.zero);
			foreach (Vector3 v in vertices) b.Encapsulate(v);
			bounds = b;
		}
		public void RecalculateNormals() { }
		public void MarkDynamic() { }
		public void SetTriangles(int[] t, int submesh) { triangles = t; }
		public int[] GetTriangles(int submesh) { return triangles; }
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		/// <summary>
		/// Hands back the shared mesh itself; Unity's mesh getter gives a per-filter copy of the
		/// shared mesh on first access.
		/// </summary>
		public Mesh mesh { get { if (sharedMesh == null) sharedMesh = new Mesh(); return sharedMesh; } set { sharedMesh = value; } }
	}

	public struct CharacterInfo
	{
		public int index, size;
		public float width;
		public Rect uv, vert;
		public bool flipped;
		public FontStyle style;
	}

	// No glyphs exist here: a character advances 0.55 * size (wide CJK characters from U+2E80: size), so text can be measured.
	public class Font : Object
	{
		public delegate void FontTextureRebuildCallback();
		public Material material = new Material(Shader.Find("Font"));
		public FontTextureRebuildCallback textureRebuildCallback;
		public CharacterInfo[] characterInfo = new CharacterInfo[0];
		public bool dynamic = true;
		public int fontSize = 16;
		public Font() { }
		public Font(string name) { this.name = name; }
		public void RequestCharactersInTexture(string characters) { RequestCharactersInTexture(characters, 0, FontStyle.Normal); }
		public void RequestCharactersInTexture(string characters, int size) { RequestCharactersInTexture(characters, size, FontStyle.Normal); }
		public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }
		public bool HasCharacter(char c) { return true; }
		public bool GetCharacterInfo(char ch, out CharacterInfo info) { return GetCharacterInfo(ch, out info, 0, FontStyle.Normal); }
		public bool GetCharacterInfo(char ch, out CharacterInfo info, int size) { return GetCharacterInfo(ch, out info, size, FontStyle.Normal); }
		public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
		{
			if (size <= 0) size = fontSize;
			float w = ch == '\n' ? 0f : ch >= 0x2E80 ? size : 0.55f * size;
			info = new CharacterInfo { index = ch, size = size, style = style, width = w, uv = new Rect(0, 0, 0, 0), vert = new Rect(0, 0, w, size) };
			return true;
		}
	}

	public class TextMesh : Component
	{
		public string text = "";
		public Color color = Color.white;
		public Font font;
		public int fontSize;
		public float characterSize = 1f, lineSpacing = 1f, offsetZ;
		public FontStyle fontStyle;
		public TextAnchor anchor;
		public TextAlignment alignment;
		public bool richText = true;
	}

	public class GUIText : Behaviour { public string text = ""; public Color color = Color.white; }

	public class AudioClip : Object
	{
		public float length;
		public int samples, channels = 1, frequency = 44100;
		public bool isReadyToPlay = true;
	}

	public class AudioListener : Behaviour { public static float volume = 1f; public static bool pause; }

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f, pitch = 1f, time, panLevel, pan;
		public bool mute, loop, playOnAwake = true, ignoreListenerVolume;
		public int priority = 128;
		bool playing;
		public bool isPlaying { get { return playing; } }
		/// <summary>
		/// No sound plays, and isPlaying stays true until Stop or Pause; in Unity it turns false
		/// once a non-looping clip ends.
		/// </summary>
		public void Play() { playing = clip != null; }
		public void Play(ulong delay) { Play(); }
		public void Stop() { playing = false; }
		public void Pause() { playing = false; }
		/// <summary>
		/// One-shot and at-point playback do nothing in this stub.
		/// </summary>
		public void PlayOneShot(AudioClip c) { }
		public void PlayOneShot(AudioClip c, float volumeScale) { }
		public static void PlayClipAtPoint(AudioClip c, Vector3 position) { }
	}

	public static class AudioSettings
	{
		static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		public static double dspTime { get { return clock.Elapsed.TotalSeconds; } }
		public static int outputSampleRate = 44100;
	}

	public class AnimationClip : Object
	{
		public float length = 1f, frameRate = 30f;
		public WrapMode wrapMode;
	}

	public class AnimationState
	{
		public string name;
		public AnimationClip clip;
		public float speed = 1f, time, weight, length = 1f;
		public bool enabled;
		public WrapMode wrapMode;
		public int layer;
		public float normalizedTime { get { return length > 0 ? time / length : 0f; } set { time = value * length; } }
	}

	public class Animation : Behaviour, System.Collections.IEnumerable
	{
		public AnimationClip clip;
		public bool playAutomatically = true;
		public WrapMode wrapMode;
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		string playing;
		public AnimationState this[string name]
		{
			get
			{
				AnimationState s;
				// An unknown name creates an empty state here, so Play(name) also always succeeds;
				// Unity returns null for a missing state, and Play returns false.
				if (!states.TryGetValue(name, out s)) states[name] = s = new AnimationState { name = name, clip = clip != null && clip.name == name ? clip : null };
				return s;
			}
		}
		public bool isPlaying { get { return playing != null; } }
		public bool IsPlaying(string name) { return playing == name; }
		public bool Play() { return clip != null && Play(clip.name); }
		// a stopped state starts from its time (0 once a clip has ended, or what the caller set); Tick runs it each frame
		public bool Play(string name) { AnimationState s = this[name]; s.enabled = true; if (s.time >= s.length) s.time = 0; playing = name; return true; }
		internal void Tick(float dt)
		{
			if (playing == null || !isActiveAndEnabled) return;
			AnimationState s = this[playing];
			s.time += dt * s.speed;
			if (s.time >= s.length && (s.wrapMode != WrapMode.Loop && wrapMode != WrapMode.Loop)) { s.time = 0; playing = null; }
		}
		public bool Play(string name, PlayMode mode) { return Play(name); }
		public void CrossFade(string name) { Play(name); }
		public void Stop() { playing = null; }
		public void Stop(string name) { if (playing == name) playing = null; }
		public void Sample() { }
		public void AddClip(AnimationClip c, string name) { this[name].clip = c; }
		public int GetClipCount() { return states.Count; }
		public System.Collections.IEnumerator GetEnumerator() { return states.Values.ToList().GetEnumerator(); }
	}

	public struct AnimatorStateInfo
	{
		internal int hash; internal float time;
		public float normalizedTime { get { return time; } }
		/// <summary>
		/// Always 1 in this stub, whereas Unity reports the clip length in seconds.
		/// </summary>
		public float length { get { return 1f; } }
		public int nameHash { get { return hash; } }
		/// <summary>
		/// Compares against string.GetHashCode, which must match how
		/// Animator.GetCurrentAnimatorStateInfo builds hash; Unity uses Animator.StringToHash.
		/// </summary>
		public bool IsName(string name) { return name.GetHashCode() == hash; }
	}

	public class Animator : Behaviour
	{
		public float speed = 1f;
		public bool applyRootMotion;
		string state = ""; float stateTime;
		public void Play(string stateName) { Play(stateName, -1, 0f); }
		public void Play(string stateName, int layer) { Play(stateName, layer, 0f); }
		public void Play(string stateName, int layer, float normalizedTime) { state = stateName; stateTime = normalizedTime; }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { hash = state.GetHashCode(), time = stateTime }; }
		/// <summary>
		/// Parameter values are dropped in this stub, so nothing can read them back.
		/// </summary>
		public void SetTrigger(string name) { }
		public void SetBool(string name, bool v) { }
		public void SetFloat(string name, float v) { }
		public void SetInteger(string name, int v) { }
	}

	[Serializable]
	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;
		public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0f; }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	// Evaluate interpolates the keys linearly (Unity uses Hermite tangents); outside the keys it clamps.
	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys = new Keyframe[0];
		public WrapMode preWrapMode, postWrapMode;
		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
		public int length { get { return keys.Length; } }
		public Keyframe this[int i] { get { return keys[i]; } }
		public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }
		public int AddKey(Keyframe k)
		{
			var l = keys.ToList(); l.Add(k); keys = l.OrderBy(x => x.time).ToArray();
			// A key whose time is already used is added as a duplicate here; Unity rejects it and
			// returns -1.
			return Array.IndexOf(keys, k);
		}
		public float Evaluate(float t)
		{
			if (keys.Length == 0) return 0f;
			if (t <= keys[0].time) return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
				if (t <= keys[i].time)
				{
					Keyframe a = keys[i - 1], b = keys[i];
					float d = b.time - a.time;
					return d <= 0f ? b.value : a.value + (b.value - a.value) * (t - a.time) / d;
				}
			return keys[keys.Length - 1].value;
		}
		public static AnimationCurve Linear(float t0, float v0, float t1, float v1) { return new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1)); }
		public static AnimationCurve EaseInOut(float t0, float v0, float t1, float v1) { return Linear(t0, v0, t1, v1); }
	}

	public static class RenderSettings
	{
		public static bool fog;
		public static FogMode fogMode = FogMode.ExponentialSquared;
		public static Color fogColor = Color.gray, ambientLight = Color.gray;
		public static float fogDensity = 0.01f, fogStartDistance, fogEndDistance = 300f;
		public static Material skybox;
	}

	public static class Gizmos
	{
		public static Color color = Color.white;
		public static Matrix4x4 matrix = Matrix4x4.identity;
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}

	public sealed class GUILayoutOption { }
	public class GUIStyle { public int fontSize; public FontStyle fontStyle; public TextAnchor alignment; }
	public class GUIContent { public string text; public GUIContent(string text) { this.text = text; } }
	public static class GUI
	{
		public static Color color = Color.white, backgroundColor = Color.white, contentColor = Color.white;
		public static bool enabled = true;
		public static int depth;
		public static Matrix4x4 matrix = Matrix4x4.identity;
		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		/// <summary>
		/// Nothing is drawn, buttons never report a click, and toggles and text fields return their
		/// input unchanged.
		/// </summary>
		public static bool Button(Rect position, string text) { return false; }
		public static bool Toggle(Rect position, bool value, string text) { return value; }
		public static string TextField(Rect position, string text) { return text; }
		public static void Box(Rect position, string text) { }
	}
	public static class GUILayout
	{
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static bool Button(string text, params GUILayoutOption[] options) { return false; }
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return value; }
		public static string TextField(string text, params GUILayoutOption[] options) { return text; }
		public static GUILayoutOption MinHeight(float h) { return new GUILayoutOption(); }
		public static GUILayoutOption MinWidth(float w) { return new GUILayoutOption(); }
		public static GUILayoutOption Width(float w) { return new GUILayoutOption(); }
		public static GUILayoutOption Height(float h) { return new GUILayoutOption(); }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginArea(Rect r) { }
		public static void EndArea() { }
		public static void Space(float pixels) { }
	}

	// Android bridge: on this desktop stand-in every call does nothing and answers the default value.
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args) { }
		public void Call(string methodName, params object[] args) { }
		public T Call<T>(string methodName, params object[] args) { return default(T); }
		public void CallStatic(string methodName, params object[] args) { }
		public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
		public T Get<T>(string fieldName) { return default(T); }
		public void Set<T>(string fieldName, T val) { }
		public T GetStatic<T>(string fieldName) { return default(T); }
		public void SetStatic<T>(string fieldName, T val) { }
		public void Dispose() { }
	}
	public class AndroidJavaClass : AndroidJavaObject { public AndroidJavaClass(string className) : base(className) { } }
	public class AndroidJavaProxy { public AndroidJavaProxy(string javaInterface) { } }
}
