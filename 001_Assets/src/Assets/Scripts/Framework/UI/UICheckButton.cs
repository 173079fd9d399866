/*
 * Radio-style button: a click resets the first checked sibling UICheckButton under the same parent
 * and checks this one, so clicking a button that is already checked leaves it checked. The state
 * setter inherited from UIButton drives OnStateChange, which shows the checked, normal or disabled
 * sprite. Press and hover are overridden with empty bodies, so the base handling for them never
 * runs.
 */
using UnityEngine;
using System.Collections.Generic;
using ZENLANIX;
using ZENLANIX.UI;

public class UICheckButton : UIButton {
	List<UICheckButton> mBrothers = new List<UICheckButton>();

	[SerializeField, HideInInspector]
	private Sprite checkedSprite_ = null;

	#region Expose Property
	public bool isChecked
	{
		get{ return state_ == State.Checked; }
	}

	[ExposeProperty("State", 1, 0)]
	public bool Checked
	{
		get {
			return isChecked;
		}
		set {
			if( value )
				state = State.Checked;
			else
				state = State.Normal;
		}
	}

	[ExposeProperty("Sprite Image", 4, 0)]
	public virtual Sprite checkedSprite
	{
		get { return checkedSprite_; }
		set {
			checkedSprite_ = value;
			// Re-assigning state refreshes the image when the checked sprite changes.
			state = state_;
		}
	}
	#endregion

	void Start() {
		base.Start();
		UICheckButton[] top = null;
		// Siblings come from one level up, the parent's whole subtree minus this button, unlike
		// UICheckBox, which searches from the grandparent.
		if (parent != null) {
			mBrothers = new List<UICheckButton>();
			top = parent.GetComponentsInChildren<UICheckButton> ();
		}else if (transform.parent != null) {
			mBrothers = new List<UICheckButton>();
			top = transform.parent.GetComponentsInChildren<UICheckButton> ();
		}
		
		if( top != null ) {
			foreach( UICheckButton check in top )
			{
				if( check != this )
					mBrothers.Add( check );
			}
		}
		
		click = true;
	}

	public override void OnClick ()
	{
		base.OnClick ();
		foreach( UICheckButton check in mBrothers ) {
			if( check.state == State.Checked ) {
				check.state = State.Normal;
				break;
			}
		}
		state = State.Checked;
	}

	public override void OnPress (bool isPressed)
	{
	}

	protected override void OnHover(bool isOver)
	{
	}

	protected override void OnStateChange()
	{
		switch( state_ )
		{
			case State.Checked:
				SetSprite( checkedSprite );
				break;
			case State.Normal:
				SetSprite( sprite_ );
				break;
			case State.Disabled:
				SetSprite( disabledSprite_ );
				break;
		}
	}
}
