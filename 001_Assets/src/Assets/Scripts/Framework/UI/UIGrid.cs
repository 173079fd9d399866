/*
 * Lays out list items cloned from a prefab in a grid of fixed cells, each the prefab size scaled
 * by prefabSize plus spacing. Setting count, capped by limitCount, destroys items out of range and
 * creates missing ones. Column and spacing changes raise their own flags. UpdateSize turns those
 * flags into the grid's total size and UpdateRender into item positions. UpdateRender also
 * rebuilds all items when the prefab flag is set, and relinks them through a UIDataListLink when
 * count, prefab or data change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZENLANIX.UI {
    //! 按规则排列成宫格形状的列表控件
	[ExecuteInEditMode()]
    public class UIGrid : UIListBase {
        /// <summary>
        /// Bits 25 and 26 are change flags, tested together with the inherited list flags in
        /// UpdateSize and UpdateRender.
        /// </summary>
        public const uint FlagColumn = 1U << 25;
        public const uint FlagSpace =  1U << 26;

        [SerializeField, HideInInspector]
        protected Vector2 spacing_ = new Vector2( 10, 10 );
        
        [SerializeField, HideInInspector]
        protected int column_ = 5;

        int limitCount_ = -1;
        
        #region Expose Property
        [ExposeProperty("21_Grid Info", 1)]
        public int column {
            get {
                return column_;
            }
            set {
                if( column_ != value ) {
                    column_ = value;
                    SetChanged( FlagColumn );
                }
            }
        }

        [ExposeProperty("21_Grid Info", 2)]
        public Vector2 spacing {
            get {
                return spacing_;
            }
            set {
                if( spacing_ != value ) {
                    spacing_ = value;
                    SetChanged( FlagSpace );
                }
            }
        }

        public Vector2 itemSize {
            get {
                var space = spacing_;
                var size = Vector2.zero;
                if (itemPrefab_ != null) {
                    // Spacing (10, 10), prefab size (50, 40) and prefabSize (1, 1) give a cell of
                    // (60, 50); without a prefab the cell is the spacing alone.
                    size = itemPrefab_.size;
                    size.x = size.x * prefabSize.x;
                    size.y = size.y * prefabSize.y;
                }

                space += size;
                return space;
            }
        }

        [ExposeProperty("30_DebugInfo", 0)]
        public override int count {
            get { return count_; }
            set {
                // Negative values become 0, and a positive limitCount caps the value, so 9 with a
                // limit of 5 becomes 5; a limit of 0 or less means no cap.
                value = Mathf.Max(0, value);
                if (limitCount_ > 0) {
                    value = Mathf.Min(value, limitCount_);
                }

                if (count_ != value) {
                    List<int> toRemove = new List<int>();
                    // Keys are collected first so actives_ is not changed while it is being
                    // enumerated; shrinking from 8 to 3 destroys keys 3 to 7.
                    foreach (var it in actives_) {
                        if (it.Key < 0 || it.Key >= value) {
                            toRemove.Add(it.Key);
                        }
                    }

                    foreach (var it in toRemove) {
                        DestroyItemObject(it);
                    }

                    if (itemPrefab_ != null) {
                        // New items take key actives_.Count, which relies on the remaining keys
                        // running from 0 without gaps.
                        while (actives_.Count < value) {
                            CreateItemObject(actives_.Count);
                        }
                    }

                    count_ = value;
                    SetChanged(FlagListCount);
                }
            }
        }

        public int limitCount {
            get {
                return limitCount_;
            }
            set {
                limitCount_ = value;
            }
        }
		#endregion

		public override void Awake()
		{
			ClearItemObject();
            for (int i = 0; i < count_; ++i) {
                CreateItemObject(i);
            }
		}

		public override void OnEnable()
		{
			base.OnEnable();
			if (!Application.isPlaying) {
				for (int i = 0; i < count_; ++i) {
					CreateItemObject(i);
				}
			}
		}

        public override void UpdateSize() {
            if (IsChanged(FlagListCount | FlagSpace | FlagColumn)) {
                var space = itemSize;
                var size = size_;
                if( column_ > 0 ) {
                    size.x = column_ * space.x;
                    // Rows are rounded up: 12 items in 5 columns with cell (60, 50) make 300 by
                    // 150. A column count of 0 or less puts all items in one row.
                    size.y = (count_ / column_ + (count % column_ > 0 ? 1 : 0)) * space.y;
                }else {
                    size.x = count_ * space.x;
                    size.y = space.y;
                }

                SetTargetSize( size );
            }

            base.UpdateSize();
        }

		public override void UpdateRender() 
        {
            if (itemPrefab_ == null)
                return;

            if (IsChanged( FlagPrefab ) ) {
                ClearItemObject();
                for (int i = 0; i < count_; ++i) {
                    CreateItemObject(i);
                }
            }

            if( changed_ != 0 ) {
                int col = 0;
                int row = 0;
                Vector2 itemSize = this.itemSize;
                Vector2 offset = itemPrefab_.pivot;
                offset.Scale( itemSize );
                for( int i = 0;i < actives_.Count;i++ ) {
                    // Index 7 in 5 columns is row 1, column 2, placed at (120, 50) plus the pivot
                    // offset; with column 0 the column counter just advances, so the items form
                    // one row.
                    if( column_ > 0 ) {
                        row = i / column_;
                        col = i % column_;
                    }

                    actives_[i].position = new Vector2( itemSize.x * col, itemSize.y * row ) + offset;

                    if( column_ == 0 )
                        col++;
                }
            }

            if (IsChanged(FlagListCount | FlagPrefab | FlagDataStore)) {
                // Only a UIDataListLink on this GameObject is used, and each item is linked with
                // its key as the index.
                var linker = GetComponent<UIDataListLink>();
                if (linker != null) {
                    foreach (var it in this.actives_) {
                        linker.LinkListItem(it.Value, it.Key);
                    }
                }
            }
		}

		public override void SetData(object data)
		{
			if (data != null) {
				var code = Type.GetTypeCode(data.GetType());
				var pdata = data;
				// Data with TypeCode Object goes to the base SetData. Int32 or UInt32 sets the
				// count and flags the data store only when the number differs; other primitive
				// types are ignored. A UInt32 above int.MaxValue makes Convert.ToInt32 throw
				// OverflowException.
				if (code == TypeCode.Object) {
					base.SetData(data);
				}

				switch (code) {
				case TypeCode.Int32:
				case TypeCode.UInt32:
				{
					int num = Convert.ToInt32(pdata);
					if (num != count) {
						count = num;
						SetChanged(FlagDataStore);
					}
				}
				break;
				}
			}
			else {
				count = 0;
			}
		}
    }


}
