using Xunit;
using Xunit.Abstractions;
using UnityEngine;
using ZENLANIX.UI;

public class JobsUpgradeTests
{
	readonly ITestOutputHelper o;
	public JobsUpgradeTests(ITestOutputHelper o) { this.o = o; }
	[Fact]
	public void Dbg()
	{
		using (var game = new GameSession("veteran"))
		{
			game.Do("click Close_Btn", "wait 1", "click Close_Btn", "wait 1", "click Menu_List[2]", "wait 2", "click Menu_List[1]", "wait 2");
			var g = GameObject.Find("cardBgGrid");
			o.WriteLine("found " + (g != null)); o.WriteLine(game.Screens);
			foreach (UIGrid n in Object.FindObjectsOfType(typeof(UIGrid))) { o.WriteLine(n.id + " count=" + n.count + " children=" + n.transform.childCount); for (int i = 0; i < n.transform.childCount; i++) { var c = n.transform.GetChild(i); o.WriteLine("  " + c.name + " active=" + c.gameObject.activeSelf + " node=" + (c.GetComponent<UINode>() != null ? c.GetComponent<UINode>().id : "-")); } }
		}
	}
}
