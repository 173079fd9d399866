/*
 * Checks that the engine loop behaves as the game expects. It covers the null comparison of
 * destroyed objects, the order of lifecycle callbacks, SendMessage and Invoke, coroutines, and
 * prefab loading with Instantiate. Every test first calls Fresh, which resets the engine scene and
 * clears the static log that the nested behaviours write to. Take then drains that log so each
 * assertion sees only what happened since the last check. Time and frames advance only through
 * EngineLoop.RunFrame and RunFor, so deferred callbacks such as Start and Update are asserted
 * after those calls.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in keeps its scene in static state: tests that run frames must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>
	/// The prefab text gives this field as the member name "Second", and the clone is expected to
	/// hold ProbeMode.Second.
	/// </summary>
	public enum ProbeMode { First, Second }

	/// <summary>
	/// Component loaded from the prefab in the Instantiate test, with one field per kind of value
	/// that the copy must handle: numbers, text, object references, vectors, colours, an enum, and
	/// private fields with and without SerializeField.
	/// </summary>
	public class PrefabHolder : MonoBehaviour
	{
		public int count;
		public string label;
		/// <summary>
		/// In the prefab this is "#Sub"; the test expects it to resolve to the Sub child of the
		/// same root, both in the asset and in every clone.
		/// </summary>
		public GameObject child;
		/// <summary>
		/// In the prefab this is "#"; the test expects the Sub child's holder to point back at the
		/// root holder of its own clone, not the asset's.
		/// </summary>
		public PrefabHolder back;
		/// <summary>
		/// Private but marked SerializeField, so the clone is expected to carry the prefab's 7;
		/// scratch has no attribute, so the 5 set on the asset reads 0 on the clone.
		/// </summary>
		[SerializeField] int hidden = 0;
		int scratch;
		public Vector2 offset;
		public Color tint;
		public ProbeMode mode;
		/// <summary>
		/// Counts Awake calls: a loaded asset reads 0, meaning it is not woken, while a fresh clone
		/// reads 1.
		/// </summary>
		public int awakes;
		public int Hidden { get { return hidden; } }
		public int Scratch { get { return scratch; } set { scratch = value; } }
		void Awake() { awakes++; }
	}

	public class EngineTests
	{
		/// <summary>
		/// Shared by every behaviour below and by every test, so it relies on the assembly-wide ban
		/// on parallel tests and on Fresh clearing it.
		/// </summary>
		static readonly List<string> log = new List<string>();

		/// <summary>
		/// Logs "name.Callback" for each lifecycle message, so a test can compare the exact order
		/// of callbacks across objects.
		/// </summary>
		class Probe : MonoBehaviour
		{
			void Awake() { log.Add(name + ".Awake"); }
			void OnEnable() { log.Add(name + ".OnEnable"); }
			void Start() { log.Add(name + ".Start"); }
			void Update() { log.Add(name + ".Update"); }
			void LateUpdate() { log.Add(name + ".LateUpdate"); }
			void OnDisable() { log.Add(name + ".OnDisable"); }
			void OnDestroy() { log.Add(name + ".OnDestroy"); }
		}
		/// <summary>
		/// Paired with DerivedNode to check that an overridden Update runs once, as the override
		/// only; the base entry must never appear.
		/// </summary>
		class BaseNode : MonoBehaviour { protected virtual void Update() { log.Add("base"); } }
		class DerivedNode : BaseNode { protected override void Update() { log.Add("derived"); } }
		/// <summary>
		/// Target for SendMessage, Invoke and coroutines; its methods are private, so the engine
		/// must find them by name.
		/// </summary>
		class Receiver : MonoBehaviour
		{
			void OnClick() { log.Add("click"); }
			void OnDrag(Vector2 d) { log.Add("drag " + d.x + "," + d.y); }
			/// <summary>
			/// Throws so the test can check that SendMessage reports the exception as a
			/// LogType.Exception log entry and does not let it escape.
			/// </summary>
			void Boom() { throw new System.InvalidOperationException("boom"); }
			void Ping() { log.Add("ping"); }
			/// <summary>
			/// Waits 0.1 s, then waits on a child started with StartCoroutine, then yields a bare
			/// IEnumerator. Both forms must run Child to its end before the next log line.
			/// </summary>
			public IEnumerator Main()
			{
				log.Add("start");
				yield return new WaitForSeconds(0.1f);
				// Logs True only if game time had reached 0.1 s when the wait ended.
				log.Add("waited " + (Time.time >= 0.1f));
				yield return StartCoroutine(Child());
				log.Add("after child");
				yield return Child();
				log.Add("after nested");
			}
			/// <summary>
			/// Resumes twice (a null, then the plain value 1) before logging, so it spans more than
			/// one frame.
			/// </summary>
			IEnumerator Child() { yield return null; yield return 1; log.Add("child"); }
		}

		/// <summary>
		/// Copies the log and clears it, so each call returns only the entries since the previous
		/// one.
		/// </summary>
		static List<string> Take() { var r = new List<string>(log); log.Clear(); return r; }
		static void Fresh() { EngineLoop.Reset(); log.Clear(); }

		/// <summary>
		/// Object.Destroy is deferred to the end of the frame, so go still compares non-null until
		/// RunFrame.
		/// </summary>
		[Fact]
		public void DestroyedObjectsCompareEqualToNull()
		{
			Fresh();
			var go = new GameObject("a");
			var probe = go.AddComponent<Probe>();
			Object.Destroy(go);
			Assert.True(go != null);
			EngineLoop.RunFrame();
			Assert.True(go == null);
			Assert.False(go);
			Assert.True(probe == null);
			// The overloaded == and bool conversion report null, yet the C# object itself still
			// exists.
			Assert.False(ReferenceEquals(go, null));
			var other = new GameObject("b").AddComponent<Probe>();
			// DestroyImmediate on a component removes it at once while its GameObject "b" stays in
			// the scene and can still be found.
			Object.DestroyImmediate(other);
			Assert.True(other == null);
			Assert.Null(GameObject.Find("b").GetComponent<Probe>());
		}

		[Fact]
		public void LifecycleFollowsAddComponentSetActiveAndFrames()
		{
			Fresh();
			var root = new GameObject("r");
			var kid = new GameObject("k");
			kid.transform.parent = root.transform;
			root.AddComponent<Probe>();
			// AddComponent on an active object runs Awake and OnEnable at once; Start waits for
			// the first frame.
			Assert.Equal(new[] { "r.Awake", "r.OnEnable" }, Take());
			kid.SetActive(false);
			kid.AddComponent<Probe>();
			// kid is inactive, so its new Probe gets no callbacks until SetActive(true) replays
			// Awake and OnEnable.
			Assert.Empty(Take());
			kid.SetActive(true);
			Assert.Equal(new[] { "k.Awake", "k.OnEnable" }, Take());
			EngineLoop.RunFrame();
			// Every Start runs before any Update, and every Update before any LateUpdate, in the
			// order the objects were made.
			Assert.Equal(new[] { "r.Start", "k.Start", "r.Update", "k.Update", "r.LateUpdate", "k.LateUpdate" }, Take());
			root.SetActive(false);
			// Deactivating the parent disables the child's behaviours too, and the following frame
			// calls nothing on either.
			Assert.Equal(new[] { "r.OnDisable", "k.OnDisable" }, Take());
			EngineLoop.RunFrame();
			Assert.Empty(Take());
			root.SetActive(true);
			root.GetComponent<Probe>().enabled = false;
			// Reactivating re-enables both; then disabling r's component alone gives r.OnDisable
			// only.
			Assert.Equal(new[] { "r.OnEnable", "k.OnEnable", "r.OnDisable" }, Take());
			Object.DestroyImmediate(root);
			// r is already disabled, so only k gets OnDisable; OnDestroy runs on the parent before
			// the child.
			Assert.Equal(new[] { "k.OnDisable", "r.OnDestroy", "k.OnDestroy" }, Take());
			new GameObject("d").AddComponent<DerivedNode>();
			EngineLoop.RunFrame();
			Assert.Equal(new[] { "derived" }, Take());
		}

		[Fact]
		public void SendMessageInvokeAndExceptions()
		{
			Fresh();
			var logged = new List<LogType>();
			Application.RegisterLogCallbackThreaded((c, s, t) => logged.Add(t));
			var r = new GameObject("m").AddComponent<Receiver>();
			r.gameObject.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
			r.SendMessage("OnDrag", new Vector2(1, 2), SendMessageOptions.DontRequireReceiver);
			r.gameObject.SendMessage("Missing", SendMessageOptions.DontRequireReceiver);
			Assert.Empty(logged);
			r.SendMessage("Boom", null);
			Assert.Equal(new[] { LogType.Exception }, logged);
			r.Invoke("Ping", 0.05f);
			Assert.True(r.IsInvoking("Ping"));
			Assert.Equal(new[] { "click", "drag 1,2" }, Take());
			// Moves time past the 0.05 s delay, so Ping fires once and IsInvoking turns false.
			EngineLoop.RunFor(0.2f);
			Assert.Equal(new[] { "ping" }, Take());
			Assert.False(r.IsInvoking("Ping"));
		}

		[Fact]
		public void CoroutinesWaitForSecondsAndNestedCoroutines()
		{
			Fresh();
			var r = new GameObject("c").AddComponent<Receiver>();
			r.StartCoroutine(r.Main());
			EngineLoop.RunFrame();
			// The 0.1 s wait holds Main after its first step, so one frame logs only "start".
			Assert.Equal(new[] { "start" }, Take());
			EngineLoop.RunFor(0.6f);
			Assert.Equal(new[] { "waited True", "child", "after child", "child", "after nested" }, Take());
		}

		/// <summary>
		/// Writes a prefab file under Resources next to the test binary, then loads it by path
		/// without its extension.
		/// </summary>
		[Fact]
		public void InstantiateCopiesSerializedFieldsAndRemapsReferences()
		{
			Fresh();
			string dir = Path.Combine(System.AppContext.BaseDirectory, "Resources", "enginetest");
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "holder.prefab"), @"{ ""name"": ""Root"", ""components"": [ { ""type"": ""PrefabHolder"", ""fields"": {
				""count"": 3, ""label"": ""hi"", ""child"": ""#Sub"", ""hidden"": 7, ""offset"": [1, 2], ""tint"": [1, 0, 0, 1], ""mode"": ""Second"" } } ],
				""children"": [ { ""name"": ""Sub"", ""localPosition"": [0, 5, 0], ""components"": [ { ""type"": ""PrefabHolder"", ""fields"": { ""back"": ""#"" } } ] } ] }");
			var asset = (GameObject)Resources.Load("enginetest/holder", typeof(GameObject));
			var a = asset.GetComponent<PrefabHolder>();
			Assert.Equal(0, a.awakes);
			a.Scratch = 5;

			var clone = (GameObject)Object.Instantiate(asset);
			var h = clone.GetComponent<PrefabHolder>();
			Assert.Equal("Root(Clone)", clone.name);
			Assert.Equal(new object[] { 3, "hi", 7, 0, new Vector2(1, 2), Color.red, ProbeMode.Second, 1 },
				new object[] { h.count, h.label, h.Hidden, h.Scratch, h.offset, h.tint, h.mode, h.awakes });
			Assert.Same(clone.transform, h.child.transform.parent);
			Assert.Same(h, h.child.GetComponent<PrefabHolder>().back);
			Assert.NotSame(a.child, h.child);
			clone.transform.position = new Vector3(10, 0, 0);
			clone.transform.localScale = new Vector3(2, 2, 2);
			// The child's local position is (0,5,0); parent position (10,0,0) with scale 2 gives
			// world (10+0, 0+2×5, 0) = (10,10,0).
			Assert.Equal(new Vector3(10, 10, 0), h.child.transform.position);

			h.count = 9;
			// Instantiating a component clones its whole GameObject and returns the matching
			// component, carrying live values such as count 9 and the changed scale.
			var again = (PrefabHolder)Object.Instantiate(h);
			Assert.Equal(9, again.count);
			Assert.Same(again.transform, again.child.transform.parent);
			Assert.Equal(new Vector3(2, 2, 2), again.transform.localScale);
		}
	}
}
