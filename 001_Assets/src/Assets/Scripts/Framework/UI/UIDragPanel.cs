/*
 * Scrollable viewport that holds one clone of a prefab and moves it when dragged, clamped inside
 * the frame. UpdateRender creates the clone on demand and sets this panel as the eventHandler of
 * every node in its subtree. OnDrag applies speed to the drag delta and clamps the result in
 * ValidateRange. In edit mode the clone is destroyed on enable and disable, so the next
 * UpdateRender rebuilds it. Other code can rescale the content, read its scale and position, or
 * center it on a point.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZENLANIX.UI {
	[ExecuteInEditMode()]
    public class UIDragPanel : UIGroup {
        public enum DragDirection {
            DD_Up,
            DD_Down,
        }

        [SerializeField, HideInInspector]
        protected UINode itemPrefab_ = null;

		[SerializeField, HideInInspector]
		protected DragDirection mDirection = DragDirection.DD_Up;

		[SerializeField, HideInInspector]
		protected float speed_ = 1.0f;

        UINode mPanelChild = null;
		Vector2 mPanelSize = Vector2.zero;

        #region Expose Property
		[ExposeProperty("20_Item Prefab", 0)]
		public UINode itemPrefab {
			get {
				return itemPrefab_;
			}
			set {
				if (itemPrefab_ != value) {
					itemPrefab_ = value;
				}
			}
		}

		[ExposeProperty("20_Drag Speed", 0)]
		public float DragSpeed {
			get {
				return speed_;
			}
			set {
				if (speed_ != value) {
					speed_ = value;
				}
			}
		}

		[ExposeProperty("20_Drag Direction", 0)]
		public DragDirection dragDirection {
			get {
				return mDirection;
			}
			set {
				if (mDirection != value) {
					mDirection = value;
					InitPanelPosition();
				}
			}
		}
		#endregion
		#region Attribute
		protected Vector2 panelSize {
			get { return mPanelSize; }
		}
		#endregion

		public override void Awake()
		{
            clip = true;
        }

		public override void OnEnable()
		{
			base.OnEnable();

			if (!Application.isPlaying) {
				DestoryPanel();
			}

	        click = true;
        }

		public override void OnDisable()
		{
			base.OnDisable();

			if (!Application.isPlaying) {
				DestoryPanel();
			}
		}

		public override void OnDestroy()
		{
            DestoryPanel();
			base.OnDestroy();
        }

		protected virtual void OnDrop(GameObject go)
		{
			base.OnDrop(go);
		}

		public override void OnDrag (Vector2 delta)
		{
			base.OnDrag (delta);
			// The screen delta is divided by UIScreen.PixelDensity before CalcPosition applies
			// speed.
			CalcPosition (delta / UIScreen.PixelDensity);
		}

		public void OnChildDrag(GameObject go, Vector2 delta)
		{
			OnDrag (delta);
		}

		void CreatePanel()
		{
			// Creates at most one clone: nothing happens while mPanelChild exists or when the
			// prefab is unset.
			if (itemPrefab_ != null && mPanelChild == null ) {
				mPanelChild = GameObject.Instantiate( itemPrefab_ ) as UINode;
				if( mPanelChild != null ) {
					if( Application.isPlaying ) {
						mPanelChild.transform.parent = transform;
					}else {
                        UITools.SetHideFlag(mPanelChild.gameObject, HideFlags.HideAndDontSave);
                    }
					mPanelChild.gameObject.SetActive( true );
                    // The content size is cached here for InitPanelPosition.
                    mPanelSize = mPanelChild.frameSize;

					InitPanelPosition();

				}else {
					Debug.LogError( "CreatePanel failed to create panel !!" );
				}

                SetAllChildEvent(mPanelChild);
			}
		}

		/// <summary>
		/// Depth-first, so children are handled before the node itself; a null node is ignored,
		/// which covers a failed Instantiate.
		/// </summary>
		void SetAllChildEvent(UINode node) {
			if (node != null) {
				List<UINode> nodes = node.GetChilds();
				foreach (var it in nodes) {
					SetAllChildEvent(it);
				}
				node.eventHandler = this;
			}
		}

        void InitPanelPosition() {
            if (mPanelChild == null)
                return;

            // DD_Up puts the content's origin at the frame's origin. DD_Down shifts it by the
            // overflow so its far edge lines up: frame 100x200 and content 100x500 give (0, -300).
            if (mDirection == DragDirection.DD_Up) {
                mPanelChild.position = Vector2.zero;
            }
            else {
                Vector2 pos = Vector2.zero;
                if (size.x >= mPanelSize.x) {
                    pos.x = 0;
                }
                else {
                    pos.x = -(mPanelSize.x - size.x);
                }

                if (size.y >= mPanelSize.y) {
                    pos.y = 0;
                }
                else {
                    pos.y = -(mPanelSize.y - size.y);
                }

                mPanelChild.position = pos;
            }
        }

		void DestoryPanel()
		{
			if (mPanelChild != null) {
                GameObject.DestroyImmediate(mPanelChild.gameObject);
				mPanelChild = null;
			}
		}

		void CalcPosition(Vector2 delta)
		{
            Debug.Log("CalcPosition " + delta.ToString());
            // Requires mPanelChild. The size is read again because scaling can change it, and if
            // the content fits the frame on both axes the drag is ignored.
            mPanelSize = mPanelChild.frameSize;
            if (mPanelSize.x <= frameSize.x && mPanelSize.y <= frameSize.y)
                return;

            Vector2 adt = delta * speed_;
            // The vertical part is negated, so delta (4, 6) at speed 2 moves the content by (8,
            // -12).
            adt.y = -adt.y;

            adt = mPanelChild.position + adt;
            mPanelChild.position = ValidateRange(adt);
		}

        Vector2 ValidateRange(Vector2 pos) {
            mPanelSize = mPanelChild.frameSize;
            // Each axis is clamped to [-|frame - content|, 0]: frame 100 and content 300 allow x
            // from -200 to 0.
            float minX = Mathf.Abs(frameSize.x - mPanelSize.x);
            float minY = Mathf.Abs(frameSize.y - mPanelSize.y);
            if (pos.x < -minX) {
                pos.x = -minX;
            }
            if (pos.x > 0) {
                pos.x = 0;
            }
            if (pos.y < -minY) {
                pos.y = -minY;
            }
            if (pos.y > 0) {
                pos.y = 0;
            }
            return pos;
        }

		public override void UpdateRender()
		{
			CreatePanel();
		}

        public void SetChildScale(Vector2 scale, bool enlarge, float delta) {
            if (mPanelChild != null) {
                mPanelChild.scaleSize = scale;
                mPanelChild.UpdateSize();

                Vector2 pos = Vector2.zero;
                // The new position is position * (1 + 2 * delta) before clamping, so (-50, -20)
                // with delta 0.1 becomes (-60, -24).
                pos = mPanelChild.position * delta;
                pos *= 2;

                pos = ValidateRange(pos + mPanelChild.position);
                mPanelChild.position = pos;
            }
        }

		public Vector2 GetChildScaleSize()
		{
			if (mPanelChild != null) {
				return mPanelChild.scaleSize;
			}

			// Without a child, the getters return unit scale and zero position.
			return Vector2.one;
		}

		public Vector2 GetChildPosition()
		{
			if (mPanelChild != null) {
				return mPanelChild.position;
			}
			return Vector2.zero;
		}

        public void CenterPos(Vector2 pos, bool scale = true) {
            if (scale)
                pos.Scale(scaleSize);

            Vector2 p = Vector2.zero;
            // Moves the child so the point sits at the frame center: frame (200, 100) and point
            // (300, 150) give (-200, -100) before clamping. Requires mPanelChild.
            p.x = frameSize.x / 2 - pos.x;
            p.y = -(pos.y - frameSize.y / 2);
            mPanelChild.position = ValidateRange(p);
        }
    }
}
