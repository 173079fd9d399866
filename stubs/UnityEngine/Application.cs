// Stand-in for Unity 4's UnityEngine: Application, PlayerPrefs (a JSON file), Debug (stderr), SystemInfo. Keeps data, draws nothing.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5,
		WindowsEditor = 7, IPhonePlayer = 8, XBOX360 = 10, PS3 = 9, Android = 11, NaCl = 12, LinuxPlayer = 13, FlashPlayer = 15,
		MetroPlayerX86 = 18, WP8Player = 20, BB10Player = 22
	}
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum SystemLanguage { English = 10, Unknown = 42 }
	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		internal static LogCallback logCallback;
		static string persistent;

		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static bool isMobilePlatform { get { return false; } }
		public static bool isWebPlayer { get { return false; } }
		/// <summary>
		/// Always LinuxPlayer in this stub, while Unity reports the platform actually running.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static string unityVersion { get { return "4.6.9f1"; } }
		public static string version { get { return "1.0"; } }
		public static string bundleIdentifier = "com.game.client";
		public static string productName { get { return "Game"; } }
		public static string companyName { get { return "Game"; } }
		public static int targetFrameRate = -1;
		public static bool runInBackground = true;
		public static ThreadPriority backgroundLoadingPriority = ThreadPriority.Normal;
		public static int loadedLevel { get; private set; }
		public static string loadedLevelName { get; private set; }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

		static string BaseDir { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
		public static string dataPath { get { return BaseDir; } }
		public static string streamingAssetsPath { get { return Path.Combine(BaseDir, "StreamingAssets"); } }
		public static string persistentDataPath
		{
			get
			{
				if (persistent == null)
				{
					string env = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
					persistent = string.IsNullOrEmpty(env) ? Path.Combine(BaseDir, "persistent") : env;
					Directory.CreateDirectory(persistent);
				}
				return persistent;
			}
		}
		public static string temporaryCachePath { get { string p = Path.Combine(persistentDataPath, "cache"); Directory.CreateDirectory(p); return p; } }
		internal static void Reset() { persistent = null; logCallback = null; loadedLevel = 0; }

		public static void OpenURL(string url) { Console.Out.WriteLine("[OpenURL] " + url); Console.Out.Flush(); }
		public static void Quit() { EngineLoop.quitRequested = true; }
		public static void LoadLevel(int index) { loadedLevel = index; EngineLoop.RequestLoadLevel(); }
		/// <summary>
		/// The name is ignored here and index 0 is loaded; Unity loads the named scene.
		/// </summary>
		public static void LoadLevel(string name) { LoadLevel(0); }
		public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
		{
			LoadLevelAdditive(levelName);
			return new AsyncOperation();
		}
		/// <summary>
		/// This stub loads additively, while Unity's LoadLevelAsync replaces the current scene.
		/// </summary>
		public static AsyncOperation LoadLevelAsync(string levelName) { return LoadLevelAdditiveAsync(levelName); }
		// a scene of a loaded scene bundle (AssetBundle) is instantiated under a root named after it; any other is an empty root
		public static void LoadLevelAdditive(string levelName)
		{
			GameObject scene = AssetBundle.Scene(levelName);
			if (scene != null) Object.Instantiate(scene).name = levelName; else new GameObject(levelName);
		}
		public static void RegisterLogCallback(LogCallback handler) { logCallback = handler; }
		public static void RegisterLogCallbackThreaded(LogCallback handler) { logCallback = handler; }
		/// <summary>
		/// Writes nothing here; Unity saves a PNG screenshot.
		/// </summary>
		public static void CaptureScreenshot(string filename) { }
	}

	public static class Debug
	{
		public static bool isDebugBuild { get { return true; } }
		public static void Log(object message) { Write(LogType.Log, "[Log] ", message, ""); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Write(LogType.Warning, "[Warning] ", message, ""); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Write(LogType.Error, "[Error] ", message, Environment.StackTrace); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception exception) { Write(LogType.Exception, "[Error] ", exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? ""); }
		public static void LogException(Exception exception, Object context) { LogException(exception); }
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void Break() { }

		static void Write(LogType type, string prefix, object message, string stack)
		{
			string text = message == null ? "Null" : message.ToString();
			Console.Error.WriteLine(prefix + text);
			if (type == LogType.Exception) Console.Error.WriteLine(stack);
			Application.LogCallback cb = Application.logCallback;
			if (cb != null)
			{
				try { cb(text, stack, type); } catch (Exception e) { Console.Error.WriteLine("[Error] log callback: " + e.Message); }
			}
		}
	}

	// Kept in <persistentDataPath>/PlayerPrefs.json, written on every change.
	public static class PlayerPrefs
	{
		static JObject data;
		static readonly object gate = new object();
		static string File_ { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
		internal static void Reset() { lock (gate) data = null; }
		static JObject Data
		{
			get
			{
				if (data == null) data = File.Exists(File_) ? JObject.Parse(File.ReadAllText(File_)) : new JObject();
				return data;
			}
		}
		/// <summary>
		/// Each change rewrites the whole file at once, while Unity writes PlayerPrefs to disk on
		/// Save or on quit.
		/// </summary>
		static void Set(string key, JToken v) { lock (gate) { Data[key] = v; Save(); } }
		static JToken Get(string key) { lock (gate) { JToken t; return Data.TryGetValue(key, out t) ? t : null; } }
		public static void SetString(string key, string value) { Set(key, value); }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { JToken t = Get(key); return t != null && t.Type == JTokenType.String ? (string)t : defaultValue; }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { JToken t = Get(key); return t != null && t.Type == JTokenType.Integer ? (int)t : defaultValue; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { JToken t = Get(key); return t != null && t.Type == JTokenType.Float ? (float)t : defaultValue; }
		public static bool HasKey(string key) { return Get(key) != null; }
		public static void DeleteKey(string key) { lock (gate) { Data.Remove(key); Save(); } }
		public static void DeleteAll() { lock (gate) { data = new JObject(); Save(); } }
		public static void Save() { lock (gate) File.WriteAllText(File_, Data.ToString()); }
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return "Linux PC"; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static string deviceUniqueIdentifier { get { return "desktop-" + Environment.MachineName; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		/// <summary>
		/// Fixed sizes in this stub; Unity reports the device's real memory.
		/// </summary>
		public static int systemMemorySize { get { return 4096; } }
		public static int graphicsMemorySize { get { return 512; } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static string graphicsDeviceName { get { return "none"; } }
	}
}
