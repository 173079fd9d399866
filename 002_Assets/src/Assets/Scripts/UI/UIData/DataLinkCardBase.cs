using UnityEngine;
using ZENLANIX.UI;

// A card node's link: SetAlpha fades the card (and everything drawn under it) while it is picked up.
public class DataLinkCardBase : UIDataLink
{
	public void SetAlpha(float a)
	{
		UINode node = GetComponent<UINode>();
		if (node == null) return;
		Color c = node.color;
		c.a = a;
		node.color = c;
	}
}
