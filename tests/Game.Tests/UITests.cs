/*
 * Unit-tests UI components on bare GameObjects, without a GameSession: list binding to a data
 * store, label wrapping, tweening, input hit-testing and timer formatting. Each test calls
 * EngineLoop.Reset first, then drives time and input itself with RunFrame, RunFor and
 * Input.SimulateMouse. Node creates a GameObject named after the id, optionally parents it, adds
 * the UINode component and sets its id, so that lookups by id find it.
 */
using System.Collections.Generic;
using FC.DS;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using ZENLANIX;
using ZENLANIX.DS;
using ZENLANIX.UI;

namespace Game.Tests
{
	public class UITests
	{
		static T Node<T>(string id, Transform parent = null) where T : UINode
		{
			GameObject go = new GameObject(id);
			if (parent != null) go.transform.parent = parent;
			T node = go.AddComponent<T>();
			node.id = id;
			return node;
		}

		[Fact]
		public void ListBoundToStoreArrayMakesReusesAndDropsItems()
		{
			EngineLoop.Reset();
			UIGroup prefab = Node<UIGroup>("item");
			Node<UILabel>("name", prefab.transform);
			// The prefab is deactivated so that only the grid's copies count, since items keeps
			// only active children.
			prefab.gameObject.SetActive(false);

			// A fresh DataStoreManager replaces any stores left by other tests, and then the JSON
			// store uitest is registered for the link to read.
			Facade.Instance.dataStoreManager = new DataStoreManager();
			DataStoreJson ds = new DataStoreJson("uitest", JObject.Parse("{\"items\":[{\"name\":\"a\"},{\"name\":\"b\"},{\"name\":\"c\"}]}"));
			Facade.Instance.dataStoreManager.Register(ds);

			UIGroup root = Node<UIGroup>("root");
			UIGrid grid = Node<UIGrid>("grid", root.transform);
			grid.itemPrefab = prefab;
			// The grid is bound to the items array of uitest, and each item's name label to its
			// name field; Sync, one frame and UpdateNode(true) all run before the items are read.
			UIGeneralListLink link = UIGeneralListLink.Link(grid, "uitest", "items");
			link.AddSubLink("name", "name");
			link.Sync();
			EngineLoop.RunFrame();
			grid.UpdateNode(true);

			System.Func<List<UINode>> items = () => grid.GetChilds().FindAll(n => n != null && n.gameObject.activeSelf);
			System.Func<UINode, string> text = n => ((UILabel)n.GetUINode("name")).text;
			List<UINode> first = items();
			Assert.Equal(new[] { "a", "b", "c" }, first.ConvertAll(n => text(n)));
			// Generated items take the id grid[index], so the second one is grid[1].
			Assert.Equal("grid[1]", first[1].id);

			ds.SetValue("items", JArray.Parse("[{\"name\":\"x\"},{\"name\":\"y\"}]"));
			grid.UpdateNode();
			EngineLoop.RunFrame();
			List<UINode> second = items();
			Assert.Equal(new[] { "x", "y" }, second.ConvertAll(n => text(n)));
			// Going from 3 items to 2 reuses the first two objects and drops the third, which then
			// compares equal to null through Unity's overloaded ==.
			Assert.Same(first[0], second[0]);
			Assert.Same(first[1], second[1]);
			Assert.True(first[2] == null);

			ds.SetValue("items", JArray.Parse("[{\"name\":\"p\"},{\"name\":\"q\"},{\"name\":\"r\"},{\"name\":\"s\"}]"));
			// Going to 4 still reuses the first object, and the new items are read without running
			// a frame.
			grid.UpdateNode();
			List<UINode> third = items();
			Assert.Equal(new[] { "p", "q", "r", "s" }, third.ConvertAll(n => text(n)));
			Assert.Same(first[0], third[0]);
		}

		[Fact]
		public void LabelWrapsAndClipsTextToItsSize()
		{
			EngineLoop.Reset();
			UILabel label = Node<UILabel>("label");
			label.font = new Font();
			label.fontSize = 20;
			label.overflowMethod = UILabel.Overflow.ClampContent;
			label.size = new Vector2(100, 50);
			// At font size 20 in a 100 by 50 box, the five words wrap two per line and
			// ClampContent drops the lines that do not fit, leaving two.
			label.text = "aaaa bbbb cccc dddd eeee";
			label.UpdateNode(true);

			string[] lines = label.processedText.Split('\n');
			Assert.Equal(new[] { "aaaa bbbb", "cccc dddd" }, lines);
			Assert.True(label.printedSize.x <= 100 && label.printedSize.y <= 50);

			// Setting maxLineCount updates processedText without another UpdateNode, leaving one
			// line.
			label.maxLineCount = 1;
			Assert.Equal("aaaa bbbb", label.processedText);
		}

		[Fact]
		public void TweenReachesToAndCallsFinished()
		{
			EngineLoop.Reset();
			UIGroup node = Node<UIGroup>("tweened");
			bool finished = false;
			// The tween scales over 0.2 s, and running 0.5 s of frames takes it past the end, so
			// it must land exactly on the target, call finishedFunction and disable itself.
			UITweenScale tween = UITweenScale.Begin(node.gameObject, 0.2f, new Vector2(2f, 3f));
			tween.finishedFunction = () => finished = true;
			EngineLoop.RunFor(0.5f);
			Assert.True(finished);
			Assert.Equal(new Vector2(2f, 3f), node.scaleSize);
			Assert.False(tween.enabled);
		}

		[Fact]
		public void PressAndReleaseReachOnlyTheTopmostNode()
		{
			EngineLoop.Reset();
			GameObject camObject = new GameObject("UICamera");
			Camera cam = camObject.AddComponent<Camera>();
			cam.orthographic = true;
			// The orthographic size is half the screen height converted to units, so the camera
			// frames the whole screen.
			cam.orthographicSize = UIMath.PixelToUnit(Screen.height) / 2;
			camObject.AddComponent<UICamera>();

			List<string> log = new List<string>();
			UIGroup[] nodes = { Node<UIGroup>("under"), Node<UIGroup>("over") };
			// Both nodes cover the same 200 by 100 rect, and over has the higher layer, 5, so only
			// over may receive the events.
			nodes[0].layer = 1;
			nodes[1].layer = 5;
			foreach (UIGroup n in nodes)
			{
				n.position = new Vector2(-100, -50);
				n.size = new Vector2(200, 100);
				n.UpdateNode(true);
				n.click = true;
				UIEventListener l = UIEventListener.Get(n.gameObject);
				l.onClick = go => log.Add(go.name + " click");
				l.onPress = (go, down) => log.Add(go.name + " press " + down);
				l.onDrag = (go, d) => log.Add(go.name + " drag " + d.x);
			}
			EngineLoop.RunFrame();

			// The centre of over is converted from UI space to world space and then to screen
			// pixels, and the simulated mouse presses at that point.
			Vector3 point = cam.WorldToScreenPoint(nodes[1].UIToWorldPoint(Vector2.zero, UIMath.Center));
			Input.SimulateMouse(point, true);
			Input.SimulateMouse(point, false);
			EngineLoop.RunFrame();
			EngineLoop.RunFrame();
			Assert.Equal(new[] { "over press True", "over press False", "over click" }, log);

			log.Clear();
			Input.SimulateMouse(point, true);
			// Moving 30 pixels right while held gives a drag with delta x 30, and releasing after
			// a drag gives no click.
			Input.SimulateMouse(point + new Vector3(30, 0, 0), true);
			Input.SimulateMouse(point + new Vector3(30, 0, 0), false);
			for (int i = 0; i < 3; i++) EngineLoop.RunFrame();
			Assert.Equal(new[] { "over press True", "over drag 30", "over press False" }, log);
		}

		[Fact]
		public void TimerFormats()
		{
			EngineLoop.Reset();
			UITimer timer = Node<UITimer>("timer");
			// Sets the format, renders t seconds and returns the label text, so each assertion
			// tests one format on the same timer.
			string Format(UITimer.TimerFormat f, int t) { timer.timerFormat = f; timer.SetTimerText(t); return timer.text; }
			// 3725 s is 1 h 2 min 5 s, printed as 1:02:05.
			Assert.Equal("1:02:05", Format(UITimer.TimerFormat.TF_H_M_S, 3725));
			Assert.Equal("125", Format(UITimer.TimerFormat.TF_S, 125));
			// ShortTime leaves out a zero hour: 125 s gives 2:05, while 3725 s keeps the hour as
			// 1:02:05.
			Assert.Equal("2:05", Format(UITimer.TimerFormat.ShortTime, 125));
			Assert.Equal("1:02:05", Format(UITimer.TimerFormat.ShortTime, 3725));
			// Auto chooses by size: under a minute it shows only seconds (45), under an hour
			// zero-padded minutes and seconds (02:05), and otherwise the hours too.
			Assert.Equal("45", Format(UITimer.TimerFormat.Auto, 45));
			Assert.Equal("02:05", Format(UITimer.TimerFormat.Auto, 125));
			Assert.Equal("1:02:05", Format(UITimer.TimerFormat.Auto, 3725));
		}
	}
}
