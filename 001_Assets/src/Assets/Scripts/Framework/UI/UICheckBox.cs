/*
 * Two-state sprite toggle: a click flips between the checked and unchecked sprite, or, when
 * grouped, works like a radio button that clears a checked grouped sibling found under the same
 * grandparent. Every change goes through the state property. It calls OnStateChange to pick the
 * sprite for the state and SetSprite to apply it. The sprite setters re-assign the current state
 * so the image refreshes.
 */
using UnityEngine;
using System.Collections.Generic;
using ZENLANIX;
using ZENLANIX.UI;

public class UICheckBox : UISprite
{
	protected enum State
	{
		Normal,
		Checked,
	}

	[SerializeField, HideInInspector]
	protected Sprite checkSprite_ = null;

	[SerializeField, HideInInspector]
	protected Sprite uncheckSprite_ = null;

	[SerializeField, HideInInspector]
	protected bool grouped_ = false;

	protected State state_ = State.Normal;

	#region Expose Property
	[ExposeProperty("Sprite Image", 1, 0)]
	public virtual Sprite checkSprite
	{
		get { return checkSprite_; }
		set {
			checkSprite_ = value;
			// Re-assigning the current state reruns OnStateChange, so a new image shows at once if
			// it belongs to the current state.
			state = state_;
		}
	}

	[ExposeProperty("Sprite Image", 2, 0)]
	public virtual Sprite uncheckSprite
	{
		get { return uncheckSprite_; }
		set {
			uncheckSprite_ = value;
			state = state_;
		}
	}

	[ExposeProperty("Group", 1, 0)]
	public virtual bool grouped
	{
		get { return grouped_; }
		set { grouped_ = value; }
	}

	public bool isChecked
	{
		get { return state_ == State.Checked; }
		set {
			if( value )
				state = State.Checked;
			else
				state = State.Normal;
		}
	}
	#endregion

	List<UICheckBox> mBrothers = new List<UICheckBox>();
	void Start() {
		base.Start();
		UICheckBox[] top = null;
		// Siblings are every other UICheckBox under the grandparent, found through the parent
		// property when it has a grandparent, otherwise through the transform hierarchy; with no
		// grandparent the list stays empty and a grouped click has nothing to clear.
		if (parent != null && parent.parent != null) {
			mBrothers = new List<UICheckBox>();
			top = parent.parent.GetComponentsInChildren<UICheckBox> ();
		}else if (transform.parent != null && transform.parent.parent != null) {
			mBrothers = new List<UICheckBox>();
			top = transform.parent.parent.GetComponentsInChildren<UICheckBox> ();
		}

		if( top != null ) {
			foreach( UICheckBox check in top )
			{
				if( check != this )
					mBrothers.Add( check );
			}
		}

		click = true;
	}

	protected State state
	{
		get {
			return state_;
		}
		set {
			state_ = value;
			OnStateChange();
		}
	}

	protected virtual void OnStateChange()
	{
		switch( state_ )
		{
			case State.Normal:
				SetSprite( uncheckSprite );
				break;
			case State.Checked:
				SetSprite( checkSprite_ );
				break;
		}
	}

	protected void SetSprite( Sprite sp )
	{
		// Only a different sprite raises change flag 1024 and calls MakePixelPerfect, so
		// reapplying the same state does nothing.
		if( frameSprite_ != sp ) {
			frameSprite_ = sp;
			SetChanged( 1024u );
			MakePixelPerfect();
		}
	}
	
	public override void OnClick ()
	{
		base.OnClick ();
		// A grouped click never unchecks: it resets only the first checked grouped sibling it
		// finds, then checks this box even if it was already checked; ungrouped boxes simply
		// toggle.
		if( grouped_ ) {
			foreach( UICheckBox check in mBrothers )
			{
				if( check.state == UICheckBox.State.Checked &&
				   check.grouped ) {
					check.state = UICheckBox.State.Normal;
					break;
				}
			}
			state = State.Checked;
		}else {
			if( state_ == State.Normal )
				state = State.Checked;
			else
				state = State.Normal;
		}
	}
}
