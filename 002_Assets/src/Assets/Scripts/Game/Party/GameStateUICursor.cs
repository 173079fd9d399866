/*
 * Keeps the drag cursor as a static state whose screen holds one Cursor node bound to a data
 * store. SetCardCursor puts a card into the store and shows the node, and from then on OnUpdate
 * moves it under the pointer. SetCursorRigidbody gives the node a kinematic body and a trigger box
 * sized to its frame. ClearCursor removes both and hides the node. UICursorInCollisionArea tests
 * the pointer, in the screen camera's world space, against an area node's rectangle.
 */
using UnityEngine;
using ZENLANIX.State;
using ZENLANIX.UI;

/// <summary>
/// Static state: the card that follows the pointer while a card is dragged (EditParty, enhance/evolve/sell).
/// </summary>
public class GameStateUICursor : GameState
{
	public const string StateName = "UICursor";
	public const string DataStore_CursorCard = "DataStore_CursorCard";

	private UIScreen screen_;
	private UINode cursor_;
	private DeckItemVO card_;

	public override string id { get { return StateName; } }
	public override bool IsStatic { get { return true; } }
	public override bool HidePrevious { get { return false; } }

	public override void Initialize()
	{
		CreateDataStoreClass<DeckItemVO>(DataStore_CursorCard);
	}

	protected override void OnEnter(object data)
	{
		screen_ = CreateScreen(StateName);
		cursor_ = screen_.GetUINode("Cursor");
		cursor_.click = false;
		UIDataLinkPortrait.Link(cursor_, DataStore_CursorCard, string.Empty);
		// The cursor starts hidden with no card until SetCardCursor is called.
		ClearCursor();
		PushScreen(screen_, UIManager.ScreenGroup_UICursor);
	}

	protected override void OnLeave()
	{
		ClearCursor();
		PopScreen(UIManager.ScreenGroup_UICursor);
		screen_ = null;
		cursor_ = null;
	}

	public void SetCardCursor(DeckItemVO vo)
	{
		if (cursor_ == null || vo == null)
			return;
		card_ = vo;
		GetDataStore(DataStore_CursorCard).SetValue(string.Empty, vo);
		// The node is placed under the pointer before it is shown, so it does not appear for a
		// frame at its old spot.
		FollowPointer();
		cursor_.gameObject.SetActive(true);
	}

	// a body and a trigger collider on the cursor, so that the cards it passes over get OnTrigger*2D
	public void SetCursorRigidbody()
	{
		// This returns early when a body already exists, so repeated drags do not stack
		// components.
		if (cursor_ == null || cursor_.gameObject.GetComponent<Rigidbody2D>() != null)
			return;
		cursor_.gameObject.AddComponent<Rigidbody2D>().isKinematic = true;
		BoxCollider2D box = cursor_.gameObject.AddComponent<BoxCollider2D>();
		box.isTrigger = true;
		box.size = UIMath.PixelToUnit(cursor_.frameSize);
	}

	public void ClearCursor()
	{
		card_ = null;
		if (cursor_ == null)
			return;
		// DestroyImmediate lets a drag started in the same frame pass SetCursorRigidbody's
		// existing-body check and add fresh components.
		Object.DestroyImmediate(cursor_.gameObject.GetComponent<BoxCollider2D>());
		Object.DestroyImmediate(cursor_.gameObject.GetComponent<Rigidbody2D>());
		cursor_.gameObject.SetActive(false);
	}

	// true when the pointer carrying a card is inside the rectangle of the given area node
	public bool UICursorInCollisionArea(GameObject area)
	{
		UINode node = area != null ? area.GetComponent<UINode>() : null;
		// The result is false whenever no card is being carried.
		if (card_ == null || node == null || screen_ == null)
			return false;
		Vector3 p = PointerWorld();
		// These are opposite corners of the area; Min and Max make the test hold whichever way the
		// axes point.
		Vector3 a = node.UIToWorldPoint(Vector2.zero, Vector2.zero);
		Vector3 b = node.UIToWorldPoint(Vector2.zero, Vector2.one);
		return p.x >= Mathf.Min(a.x, b.x) && p.x <= Mathf.Max(a.x, b.x) && p.y >= Mathf.Min(a.y, b.y) && p.y <= Mathf.Max(a.y, b.y);
	}

	public override void OnUpdate()
	{
		if (card_ != null && cursor_ != null)
			FollowPointer();
	}

	private Vector3 PointerWorld()
	{
		return screen_.cam.ScreenToWorldPoint(Input.mousePosition);
	}

	private void FollowPointer()
	{
		UINode p = cursor_.parent;
		if (p == null || screen_.cam == null)
			return;
		// The offset is the difference of unified positions scaled by the parent's frame size. For
		// example, (0.5,0.5) minus (0,0) on a 200×100 frame gives (100,50), which is added to the
		// pointer's place in the parent.
		Vector2 t = p.unifiedPosition - cursor_.unifiedPosition;
		t.Scale(p.frameSize);
		cursor_.position = p.WorldToUIPoint(PointerWorld()) + t;
	}
}
