// Stand-in for Unity 4's UnityEngine: the frame loop (EngineLoop), lifecycle messages, coroutines, Invoke, Time. Keeps data, draws nothing.
//
// EngineLoop is the host's entry (the player and the tests call it; Unity itself has no such class):
//   Reset()                     destroy every object and clear all engine state (tests call it between cases)
//   RegisterFirstScene(open)    the action that builds the first scene; OpenFirstScene() runs it (Application.LoadLevel(0) too)
//   RunFrame()                  one frame: input edges, pending Start, Update, coroutines, Invoke timers, LateUpdate,
//                               trigger checks, end-of-frame destroys, pending LoadLevel, then one-frame keys are cleared
//   RunFor(seconds)             frames at about 30 per second of real time (sleeps between frames)
//   SendApplicationPause(bool)  OnApplicationPause to every live script (the player's pause / resume)
//   quitRequested               set by Application.Quit
// Input is injected with Input.SimulateMouse(screenPos, down) and Input.SimulateKey(key). All engine calls belong to the
// thread that runs frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineLoop
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
		[ThreadStatic] internal static bool loadingAsset;
		static Action firstScene;
		static bool levelLoadPending;
		public static volatile bool quitRequested;
		public static int frameCount { get { return Time.frameCount; } }

		internal class InvokeEntry { public MonoBehaviour owner; public string method; public float due, repeat; }

		public static void RegisterFirstScene(Action open) { firstScene = open; }
		public static void OpenFirstScene() { if (firstScene != null) firstScene(); }

		public static void Reset()
		{
			foreach (GameObject g in objects.ToArray()) if (!g.destroyed && g.transform.parent == null) DestroyNow(g);
			objects.Clear(); coroutines.Clear(); invokes.Clear(); pendingDestroys.Clear();
			levelLoadPending = false; quitRequested = false; firstScene = null;
			Time.Reset(); Input.Reset(); Physics2D.Reset(); Resources.Reset(); PlayerPrefs.Reset(); Application.Reset();
		}

		public static void RunFor(float seconds)
		{
			var sw = Stopwatch.StartNew();
			while (sw.Elapsed.TotalSeconds < seconds && !quitRequested)
			{
				long start = sw.ElapsedMilliseconds;
				RunFrame();
				int rest = 33 - (int)(sw.ElapsedMilliseconds - start);
				if (rest > 0) System.Threading.Thread.Sleep(rest);
			}
		}

		public static void RunFrame()
		{
			Time.BeginFrame();
			Input.BeginFrame();
			for (int pass = 0; pass < 4; pass++)
			{
				bool any = false;
				foreach (MonoBehaviour b in Behaviours())
					if (!b.started && b.enabledCalled && !b.destroyed) { b.started = true; any = true; Messages.Call(b, "Start"); }
				if (!any) break;
			}
			foreach (MonoBehaviour b in Behaviours()) if (b.started && b.enabledCalled && !b.destroyed) Messages.Call(b, "Update");
			foreach (GameObject g in objects.ToArray()) if (!g.destroyed) foreach (Component c in g.components.ToArray()) if (c is Animation) ((Animation)c).Tick(Time.deltaTime);
			StepCoroutines();
			RunInvokes();
			foreach (MonoBehaviour b in Behaviours()) if (b.started && b.enabledCalled && !b.destroyed) Messages.Call(b, "LateUpdate");
			Physics2D.CheckTriggers();
			RunDestroys();
			if (levelLoadPending) { levelLoadPending = false; LoadFirstLevel(); }
			Input.EndFrame();
		}

		static List<MonoBehaviour> Behaviours()
		{
			var list = new List<MonoBehaviour>();
			foreach (GameObject g in objects.ToArray())
				if (!g.destroyed) foreach (Component c in g.components) if (c is MonoBehaviour) list.Add((MonoBehaviour)c);
			return list;
		}

		// The host's pause and resume: OnApplicationPause(bool) on every live script.
		public static void SendApplicationPause(bool paused)
		{
			foreach (MonoBehaviour b in Behaviours()) if (!b.destroyed && b.gameObject.activeInHierarchy) Messages.CallWith(b, "OnApplicationPause", paused, true);
		}

		// Application.LoadLevel(0): at the end of the frame, every object not kept with DontDestroyOnLoad goes, then the first scene opens.
		internal static void RequestLoadLevel() { levelLoadPending = true; }
		static void LoadFirstLevel()
		{
			foreach (GameObject g in objects.ToArray())
				if (!g.destroyed && g.transform.parent == null && !g.dontDestroyOnLoad && (g.hideFlags & HideFlags.DontSave) == 0) DestroyNow(g);
			OpenFirstScene();
		}

		// Runs Awake/OnEnable/OnDisable of every component below go so they match the active and enabled flags.
		internal static void Refresh(GameObject go, bool recurse)
		{
			if (!go.live || go.destroyed) return;
			bool active = go.activeInHierarchy;
			foreach (Component c in go.components.ToArray()) Sync(c, active);
			if (!active) StopCoroutinesOf(go);
			if (recurse) foreach (Transform ch in go.transform.children.ToArray()) Refresh(ch.go, true);
		}
		internal static void Activate(Component c) { if (c.go.live) Sync(c, c.go.activeInHierarchy); }
		static void Sync(Component c, bool active)
		{
			if (c.destroyed) return;
			if (active && !c.awoken) { c.awoken = true; Messages.Call(c, "Awake"); if (c.destroyed) return; }
			bool want = active && (!(c is Behaviour) || ((Behaviour)c).enabled);
			if (want == c.enabledCalled || !c.awoken) return;
			c.enabledCalled = want;
			Messages.Call(c, want ? "OnEnable" : "OnDisable");
		}

		internal static void QueueDestroy(Object o, float delay) { pendingDestroys.Add(new KeyValuePair<Object, float>(o, Time.time + delay)); }
		static void RunDestroys()
		{
			var due = pendingDestroys.Where(p => p.Value <= Time.time).ToList();
			pendingDestroys.RemoveAll(p => p.Value <= Time.time);
			foreach (var p in due) DestroyNow(p.Key);
		}

		internal static void DestroyNow(Object o)
		{
			if (ReferenceEquals(o, null) || o.destroyed) return;
			if (o is Transform) { Debug.LogError("Destroying the Transform component is not allowed."); return; }
			if (o is GameObject)
			{
				var go = (GameObject)o;
				if (go.live) Deactivate(go);
				DestroyTree(go);
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
			}
			else if (o is Component)
			{
				var c = (Component)o;
				if (c.go != null && c.go.live && c.enabledCalled) { c.enabledCalled = false; Messages.Call(c, "OnDisable"); }
				if (c.awoken) Messages.Call(c, "OnDestroy");
				c.destroyed = true;
				StopCoroutinesOf(c);
				if (c.go != null) c.go.components.Remove(c);
			}
			else o.destroyed = true;
		}
		static void Deactivate(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
				if (c.enabledCalled && !c.destroyed) { c.enabledCalled = false; Messages.Call(c, "OnDisable"); }
			foreach (Transform ch in go.transform.children.ToArray()) Deactivate(ch.go);
		}
		static void DestroyTree(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
				if (!c.destroyed && c.awoken && go.live) Messages.Call(c, "OnDestroy");
			foreach (Transform ch in go.transform.children.ToArray()) DestroyTree(ch.go);
			foreach (Component c in go.components) { c.destroyed = true; StopCoroutinesOf(c); }
			go.destroyed = true;
			objects.Remove(go);
		}

		// ---- Invoke ----
		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
		{
			invokes.Add(new InvokeEntry { owner = owner, method = method, due = Time.time + time, repeat = repeat });
		}
		static void RunInvokes()
		{
			foreach (InvokeEntry e in invokes.ToArray())
			{
				if (e.owner.destroyed) { invokes.Remove(e); continue; }
				if (e.due > Time.time || !invokes.Contains(e)) continue;
				if (e.repeat < 0) invokes.Remove(e); else e.due = Time.time + Math.Max(e.repeat, 0.0001f);
				MethodInfo m = Messages.Find(e.owner.GetType(), e.method, null, false);
				if (m == null) Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
				else Messages.Call(e.owner, m, null);
			}
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			if (routine == null) return null;
			if (owner.go == null || !owner.go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = owner, name = name };
			co.stack.Push(routine);
			coroutines.Add(co);
			Step(co);
			return co;
		}
		internal static void StopCoroutines(MonoBehaviour owner, string name)
		{
			foreach (Coroutine c in coroutines) if (c.owner == (object)owner && (name == null || c.name == name)) c.done = true;
			coroutines.RemoveAll(c => c.done);
		}
		static void StopCoroutinesOf(Object o)
		{
			foreach (Coroutine c in coroutines)
				if (c.owner == (object)o || (o is GameObject && c.owner.go == (object)o)) c.done = true;
		}
		static void StepCoroutines()
		{
			foreach (Coroutine c in coroutines.ToArray())
				if (!c.done && c.lastStep < Time.frameCount && Ready(c)) Step(c);
			coroutines.RemoveAll(c => c.done);
		}
		static bool Ready(Coroutine c)
		{
			object y = c.waiting;
			if (y is WaitForSeconds) return Time.time >= c.until;
			if (y is Coroutine) return ((Coroutine)y).done;
			if (y is WWW) return ((WWW)y).isDone;
			if (y is AsyncOperation) return ((AsyncOperation)y).isDone;
			return true;
		}
		static void Step(Coroutine co)
		{
			co.lastStep = Time.frameCount;
			while (!co.done)
			{
				IEnumerator top = co.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); co.done = true; return; }
				if (co.done) return;
				if (!more)
				{
					co.stack.Pop();
					if (co.stack.Count == 0) { co.done = true; return; }
					continue;
				}
				object y = top.Current;
				if (y is WaitForSeconds) co.until = Time.time + ((WaitForSeconds)y).seconds;
				if (y is IEnumerator) { co.stack.Push((IEnumerator)y); continue; }
				co.waiting = y;
				return;
			}
		}
	}

	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	/// <summary>
	/// Nothing waits for the end of the frame here. Ready treats this yield like null, so the
	/// coroutine resumes in the next frame's coroutine step, whereas Unity resumes it at the end of
	/// the same frame after rendering.
	/// </summary>
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner; internal string name; internal bool done; internal int lastStep = -1; internal object waiting; internal float until;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
	}
	public class AsyncOperation : YieldInstruction
	{
		/// <summary>
		/// Every operation counts as finished at once, so progress reads 1 unless done is cleared,
		/// and then 0; Unity reports loading progress between those values.
		/// </summary>
		internal bool done = true;
		public bool isDone { get { return done; } }
		public float progress { get { return done ? 1f : 0f; } }
		public int priority;
		public bool allowSceneActivation = true;
	}

	public static class Time
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static double lastReal = -1;
		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		/// <summary>
		/// Equal to deltaTime here, whereas Unity smooths it over recent frames.
		/// </summary>
		public static float smoothDeltaTime { get { return deltaTime; } }
		/// <summary>
		/// RunFrame calls no FixedUpdate, so this value is only stored; Unity runs FixedUpdate at
		/// this interval.
		/// </summary>
		public static float fixedDeltaTime = 0.02f;
		public static float maximumDeltaTime = 0.3333333f;
		public static float timeScale = 1f;
		public static int frameCount { get; private set; }
		/// <summary>
		/// Equal to time, so it is not reset when a level loads, unlike Unity's timeSinceLevelLoad.
		/// </summary>
		public static float timeSinceLevelLoad { get { return time; } }
		internal static void BeginFrame()
		{
			double now = clock.Elapsed.TotalSeconds;
			float d = lastReal < 0 ? 0.0333f : (float)(now - lastReal);
			lastReal = now;
			unscaledDeltaTime = Math.Min(d, maximumDeltaTime);
			deltaTime = unscaledDeltaTime * timeScale;
			time += deltaTime; unscaledTime += unscaledDeltaTime;
			frameCount++;
		}
		internal static void Reset() { lastReal = -1; time = 0; unscaledTime = 0; deltaTime = 0; frameCount = 0; timeScale = 1f; }
	}
}
