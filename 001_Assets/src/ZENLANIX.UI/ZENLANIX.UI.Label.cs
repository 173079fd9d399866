/*
 * A text widget that draws a string with a dynamic font into a pooled mesh. Property setters store
 * a value and raise the shouldBeProcessed flag; ProcessText then loads the label's settings into
 * the static UIText state, wraps the text, shrinks or resizes for the overflow mode and records
 * the printed size. UpdateRender rebuilds the mesh through FillMesh only when that flag or certain
 * change flags are set, and FillMesh adds the pivot offset and the shadow or outline copies. A
 * static list of enabled labels and a per-font user count share one texture-rebuild callback per
 * font, which marks every listed label for reprocessing. OnEnable must run before UpdateRender,
 * because it creates the mesh that UpdateRender writes into.
 */
using ZENLANIX.UI;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZENLANIX.UI
{
	/// <summary>
	/// Labels make it easy to display information while still retaining control over the visual aspect.
	/// </summary>

	[ExecuteInEditMode]
	public class UILabel : UIWidget
	{
		/// <summary>
		/// Holds every enabled label. OnEnable adds to it and OnDisable removes from it, and
		/// OnFontTextureChanged walks it when a font texture is rebuilt.
		/// </summary>
		static BetterList<UILabel> mList = new BetterList<UILabel>();
		
		/// <summary>
		/// Counts how many labels have each font registered as activeTTF_. The callback is set when
		/// a font gets its first user and cleared when the count falls to zero.
		/// </summary>
		static Dictionary<Font,int> mFontUsage = new Dictionary<Font, int>();

        /// <summary>
        /// Passed to SetChanged when the font changes. UpdateRender tests it together with flag 16
        /// to decide whether to assign a new material.
        /// </summary>
        public const int FlagFont = 0x400;

        [HideInInspector][SerializeField] Font font_;
        [HideInInspector][SerializeField] string fontName_;
		[HideInInspector][SerializeField] string text_ = string.Empty;
        [SerializeField][HideInInspector] int fontSize_ = 16;
        [SerializeField][HideInInspector] FontStyle fontStyle_ = FontStyle.Normal;
        [HideInInspector][SerializeField] UIText.Alignment textAlignment_ = UIText.Alignment.TopLeft;
        [SerializeField][HideInInspector] int maxLineCount_ = 0;
        [SerializeField][HideInInspector] Effect effectStyle_ = Effect.None;
        [HideInInspector][SerializeField] bool encoding_ = true;
        [SerializeField][HideInInspector] bool applyGradient_ = false;
        [HideInInspector][SerializeField] Color effectColor_ = Color.black;
        [HideInInspector][SerializeField] Color gradientTop_ = Color.white;
        [HideInInspector][SerializeField] Color gradientBottom_ = new Color(0.7f, 0.7f, 0.7f);
        [HideInInspector][SerializeField] Vector2 effectDistance_ = Vector2.one;

        [SerializeField]
        [HideInInspector]
        Overflow overflow_ = Overflow.ResizeFreely;

        [HideInInspector][SerializeField] int spacingX_ = 0;
        [HideInInspector][SerializeField] int spacingY_ = 0;

        [HideInInspector][SerializeField] bool batch_ = true;

		/// <summary>
		/// The font registered in mFontUsage for this label. It is null while the label is
		/// disabled, even when font_ is set.
		/// </summary>
		Font activeTTF_;

        string processedText_;

        /// <summary>
        /// The printed text size in unscaled units. ApplyOffset uses it for the pivot shift, and
        /// the resize modes use it as the new target size.
        /// </summary>
        Vector2 mCalculatedSize = Vector2.zero;

        bool mPremultiply = false;
		/// <summary>
		/// The fraction of fontSize_ used by the last wrap pass. For example, size 20 fitting at 15
		/// gives 0.75.
		/// </summary>
		float mScale = 1f;
		/// <summary>
		/// The absolute font size. OnFontTextureChanged also uses it as the size when requesting
		/// glyphs.
		/// </summary>
		int mPrintedSize = 0;

        UIMesh meshRender_;

        /// <summary>
        /// The whole-number frame size seen by the last processedText read. A change there forces
        /// the text to be wrapped again.
        /// </summary>
        int mLastWidth;
		int mLastHeight;

		bool shouldBeProcessed_ = true;
		float density_ = 1f;

        [ExposeProperty("10_Transform", 2)]
		public override Vector2 size
		{
			get
			{
				return size_;
			}
			set
			{
				size_ = value;
				shouldBeProcessed = true;
			}
		}

		[ExposeProperty("10_Transform", 3)]
        public override Vector2 unifiedSize
		{
			get
			{
				return unifiedSize_;
			}
			set
			{
				unifiedSize_ = value;
				shouldBeProcessed = true;
			}
		}

        [ExposeProperty("Color", 0)]
        public override Color color
        {
            get
            {
                return color_;
            }

            set
            {
                color_ = value;
                shouldBeProcessed = true;
            }
        }

        /// <summary>
        /// This dirty flag is cleared only at the end of UpdateRender, after the mesh is rebuilt.
        /// Until then, each read of processedText or printedSize runs ProcessText again.
        /// </summary>
        bool shouldBeProcessed
        {
            get
            {
                return shouldBeProcessed_;
            }

            set
            {
                if (value)
                    shouldBeProcessed_ = true;
                else
                    shouldBeProcessed_ = false;
            }
        }

		public Font font
        {
			get
			{
				return font_;
			}
			set
			{
                // Releases the old font's usage count, registers the new font, re-wraps the text
                // and sets FlagFont, so the next render picks a material for the new font.
                if (font_ != value)
                {
                    // remove existing callback from Font texture request
                    SetActiveFont(null);
					font_ = value;
					shouldBeProcessed = true;
					// assign the existing callback
					SetActiveFont(value);
					ProcessAndRequest();
                    SetChanged(FlagFont);
				}
			}
		}

        public string fontName
        {
            get
            {
                return fontName_;
            }

            set
            {
                // Without setting_ nothing happens. If the name matches no font, the name is still
                // stored but the current font is kept.
                if (setting_ != null)
                {
                    UISetting.UIFont ft = setting_.GetUIFont(value);
                    if (ft != null)
                    {
                        font = ft.font;
                    }
                    fontName_ = value;
                }

            }
        }

        [ExposeProperty("130_Content", 0, 6)]
		public string text
		{
			get
			{
				return text_;
			}

			set
			{
                // Null becomes empty. Literal backslash-n pairs typed as text become real line
                // breaks. The comparison runs after this conversion, so equivalent input does not
                // reprocess.
                string t = value;
                if (string.IsNullOrEmpty(value))
                    t = string.Empty;

                t = t.Replace("\\n","\n");
                t = t.Replace("\\N", "\n");

                if (text_ == t) return;
                
                text_ = t;

				shouldBeProcessed = true;
				ProcessAndRequest();
			}
		}

        [ExposeProperty("120_Font", 1)]
        public int fontSize
        {
			get
			{
				return fontSize_;
			}
			set
			{
				// Values are clamped to 0..256, so 300 becomes 256. A size of 0 makes ProcessText
				// produce empty text.
				value = Mathf.Clamp(value, 0, 256);

				if (fontSize_ != value)
				{
					fontSize_ = value;
					shouldBeProcessed = true;
					ProcessAndRequest();
				}
			}
		}

        [ExposeProperty("120_Font", 2)]
        public FontStyle fontStyle
        {
			get
			{
				return fontStyle_;
			}
			set
			{
				if (fontStyle_ != value)
				{
					fontStyle_ = value;
					shouldBeProcessed = true;
					ProcessAndRequest();
				}
			}
		}

        [ExposeProperty("140_Format", 0)]
        public UIText.Alignment textAlignment
        {
			get
			{
				return textAlignment_;
			}
			set
			{
				if (textAlignment_ != value)
				{
					textAlignment_ = value;
					shouldBeProcessed = true;
					ProcessAndRequest();
				}
			}
		}

        [ExposeProperty("150_Effect", 0)]
        public bool applyGradient
        {
			get
			{
				return applyGradient_;
			}
			set
			{
				if (applyGradient_ != value)
				{
					applyGradient_ = value;
					shouldBeProcessed = true;
				}
			}
		}

        [ExposeProperty("150_Effect", 1)]
        public Color gradientTop
        {
			get
			{
				return gradientTop_;
			}
			set
			{
				if (gradientTop_ != value)
				{
					gradientTop_ = value;

                    // The gradient colours only change the output while the gradient is on, so
                    // otherwise no reprocess is requested.
                    if (applyGradient_)
						shouldBeProcessed = true;
				}
			}
		}

        [ExposeProperty("150_Effect", 2)]
        public Color gradientBottom
        {
			get
			{
				return gradientBottom_;
			}
			set
			{
				if (gradientBottom_ != value)
				{
					gradientBottom_ = value;

                    if (applyGradient_)
						shouldBeProcessed = true;
				}
			}
		}

        [ExposeProperty("140_Format", 1)]
        public int spacingX
        {
			get
			{
				return spacingX_;
			}
			set
			{
				if (spacingX_ != value)
				{
					spacingX_ = value;
					shouldBeProcessed = true;
				}
			}
		}

        [ExposeProperty("140_Format", 2)]
        public int spacingY
        {
			get
			{
				return spacingY_;
			}
			set
			{
				if (spacingY_ != value)
				{
					spacingY_ = value;
					shouldBeProcessed = true;
				}
			}
		}

        public bool supportEncoding
        {
			get
			{
				return encoding_;
			}
			set
			{
				if (encoding_ != value)
				{
					encoding_ = value;
					shouldBeProcessed = true;
				}
			}
		}

        [ExposeProperty("140_Format", 3)]
        public Overflow overflowMethod
        {
			get
			{
				return overflow_;
			}
			set
			{
				if (overflow_ != value)
				{
					overflow_ = value;
					shouldBeProcessed = true;
				}
			}
		}

        /// <summary>
        /// Max number of lines that can be visible when using the ClampContent overflow method.
        /// </summary>

        public int maxLineCount
        {
			get
			{
				return maxLineCount_;
			}
			set
			{
				if (maxLineCount_ != value)
				{
					// Negative values are stored as 0. The value reaches UIText.maxLines through
					// UpdateUIText.
					maxLineCount_ = Mathf.Max(value, 0);
					shouldBeProcessed = true;
				}
			}
		}

        [ExposeProperty("150_Effect", 3)]
        public Effect effectStyle
        {
			get
			{
				return effectStyle_;
			}
			set
			{
				if (effectStyle_ != value)
				{
					effectStyle_ = value;
					shouldBeProcessed = true;
				}
			}
		}

        [ExposeProperty("150_Effect", 4)]
        public Color effectColor
        {
			get
			{
				return effectColor_;
			}
			set
			{
				if (effectColor_ != value)
				{
					effectColor_ = value;
					// The effect colour is only drawn when a shadow or outline is active.
					if (effectStyle != Effect.None) shouldBeProcessed = true;
				}
			}
		}

        [ExposeProperty("150_Effect", 5)]
        public Vector2 effectDistance
        {
			get
			{
				return effectDistance_;
			}
			set
			{
				if (effectDistance_ != value)
				{
					effectDistance_ = value;
					shouldBeProcessed = true;
				}
			}
		}

        [ExposeProperty("180_Performance", 1)]
        public bool batch
        {
            get
            {
                return batch_;
            }
            set
            {
                if (batch_ != value)
                {
                    batch_ = value;
                    shouldBeProcessed = true;
                }
            }
        }

        public bool multiLine { get; set; }
        public string processedText
        {
			get
			{
				// The frame size is truncated to whole numbers. A change in either value sets the
				// dirty field directly, so resizing the widget re-wraps the text.
				int w = (int)frameSize_.x;
				int h = (int)frameSize_.y;

				if (mLastWidth != w || mLastHeight != h)
				{
					mLastWidth = w;
					mLastHeight = h;
					shouldBeProcessed_ = true;
				}

				if(shouldBeProcessed)
                    ProcessText();
				return processedText_;
			}
		}

		/// <summary>
		/// Unlike processedText, this does not compare the frame size, so it only reprocesses when
		/// the dirty flag is already set.
		/// </summary>
		public Vector2 printedSize
		{
			get
			{
				if (shouldBeProcessed)
					ProcessText();
				return mCalculatedSize;
			}
		}

		bool isValid { get { return font_ != null; } }

		/// <summary>
		/// Reference-counts fonts across labels. For example, two labels using font A give a count
		/// of 2. Disabling one drops it to 1 and keeps the callback. Disabling the second removes
		/// the entry and clears the callback.
		/// </summary>
		protected void SetActiveFont (Font fnt)
		{

			if (activeTTF_ != fnt)
			{
                // check if the previously assigned font has any users
                if (activeTTF_ != null)
                {
                    int usage;
                    if (mFontUsage.TryGetValue(activeTTF_, out usage))
                    {
                        // The count is kept from going below zero before it is written back or
                        // removed.
                        usage = Mathf.Max(0, usage - 1);

                        if (usage == 0)
                        {
                            activeTTF_.textureRebuildCallback = null;
                            mFontUsage.Remove(activeTTF_);
                        }
                        else mFontUsage[activeTTF_] = usage;
                    }

                    else
                    {
                        activeTTF_.textureRebuildCallback = null;
                    }
                }

				activeTTF_ = fnt;

				if (activeTTF_ != null)
				{
                    int usage = 0;
					// When the font is not yet counted, usage stays 0 and the shared static
					// callback is installed. The increment then stores 1.
					if (!mFontUsage.TryGetValue(activeTTF_, out usage))
                        activeTTF_.textureRebuildCallback = OnFontTextureChanged;
					mFontUsage[activeTTF_] = ++usage;
				}
			}
		}

        /// <summary>
        /// Runs when the dynamic font texture is rebuilt, which makes earlier glyph UVs stale. For
        /// each listed label with a font, it re-requests that label's text at its printed size and
        /// style, and marks the label so the next UpdateRender rebuilds its mesh.
        /// </summary>
        static void OnFontTextureChanged()
        {
            for (int i = 0; i < mList.size; ++i)
            {
                UILabel lbl = mList[i];
                if (lbl != null)
                {
                    Font fnt = lbl.font;

                    if (fnt != null)
                    {
                        fnt.RequestCharactersInTexture(lbl.text_, lbl.mPrintedSize, lbl.fontStyle_);
                        lbl.shouldBeProcessed = true;
                    }
                }
            }
        }

        /// <summary>
        /// With no font, nothing is wrapped. The dirty flag stays set, so processing happens later.
        /// </summary>
        void ProcessAndRequest()
		{
			if (font_ != null) ProcessText();
		}

        public override void Start()
        {
            shouldBeProcessed = true;
            ProcessAndRequest();
            UpdateNode(false, 0, Vector2.zero);
        }


        void ProcessText()
        {
            ProcessText(true);
        }


        /// <summary>
        /// When full is false, UpdateUIText is skipped; UpdateUIText itself calls this with false.
        /// The rect is measured in unscaled units, so a 200x50 frame at scale 2 gives 100x25. A
        /// width below 1 produces empty text.
        /// </summary>
        void ProcessText(bool full)
        {
            if (!isValid) return;

            UIText.rectWidth = (int)(frameSize_.x / frameScaleSize_.x);
            UIText.rectHeight = (int)(frameSize_.y / frameScaleSize_.y);


            mPrintedSize = Mathf.Abs(fontSize_);
            mScale = 1f;

            if (UIText.rectWidth < 1 || UIText.rectHeight < 0)
            {
                processedText_ = string.Empty;
                return;
            }
            if (full)
                UpdateUIText();

            // ResizeFreely lifts both limits so nothing wraps. ResizeHeight keeps the width and
            // lifts only the height.
            if (overflow_ == Overflow.ResizeFreely)
            {
                UIText.rectWidth = 1000000;
            }

            if (overflow_ == Overflow.ResizeFreely || overflow_ == Overflow.ResizeHeight)
            {
                UIText.rectHeight = 1000000;
            }

            // The loop starts at the full size. Only ShrinkContent goes on after a failed fit;
            // every other mode stops after the first pass at scale 1.
            if (mPrintedSize > 0)
            {
                for (int i = mPrintedSize; i > 0; --i)
                {
                    mScale = (float)i / mPrintedSize;
                    UIText.fontScale = mScale;
                    UIText.Update(false);

                    bool fits = UIText.WrapText(text_, out processedText_, true);

                    if (overflow_ == Overflow.ShrinkContent && !fits)
                    {
                        // A failed pass decrements i here and again in the loop header, so the
                        // sizes tried go 20, 18, 16 and so on. Once i reaches 1 or less, the loop
                        // stops with the last wrap result and leaves mCalculatedSize unchanged.
                        if (--i <= 1) break;
                        else continue;
                    }

                    else if (overflow_ == Overflow.ResizeFreely || overflow_ == Overflow.ResizeHeight)
                    {
                        // The measured size becomes the widget's target size. ResizeHeight first
                        // puts back the current unscaled frame width.
                        mCalculatedSize = UIText.CalculatePrintedSize(processedText_);

                        if (overflow_ == Overflow.ResizeHeight)
                        {
                            mCalculatedSize.x = frameSize_.x / frameScaleSize_.x;
                        }

                        Vector2 v = mCalculatedSize;
                        v.Scale(frameScaleSize_);
                        SetTargetSize(mCalculatedSize);
                    }
                    else
                    {
                        mCalculatedSize = UIText.CalculatePrintedSize(processedText_);
                    }

                    break;
                }
            }
            else
            {
                // A font size of 0 gives empty text at scale 1.
                processedText_ = string.Empty;
                mScale = 1f;
            }
        }

        /// <summary>
        /// Resizes the label making sure all of its content fits inside.
        /// </summary>

        public void AssumeNaturalSize()
		{
			if (font_ != null)
			{
				SetTargetSize(new Vector2(100000f, 100000f));
				ProcessText(true);
				SetTargetSize(mCalculatedSize);
                shouldBeProcessed = true;
            }
		}

		/// <summary>
		/// Text always uses a dynamic font, no need to worry about texture coordinates.
		/// </summary>

		public void FillMesh(BetterList<Vector3> verts_, BetterList<Vector2> uvs_, BetterList<Color32> cols_)
        {
			if (!isValid) return;

			int offset = verts_.size;

			Color tint = frameColor_;

			string pt = processedText;

			int indexOffset = verts_.size;

            UpdateUIText();
            UIText.tint = tint;
			UIText.Print(pt, verts_, uvs_, cols_);

            Vector2 corner2 = ApplyOffset(verts_, indexOffset);

            if (effectStyle != Effect.None)
            {
                int old = verts_.size;

 
                corner2.x = effectDistance_.x;
                corner2.y = effectDistance_.y;

                // The vertical distance is negated, so a positive effect distance moves the shadow
                // right and down.
                ApplyShadow(verts_, uvs_, cols_, offset, old, corner2.x, -corner2.y);

                if (effectStyle == Effect.Outline)
                {
                    offset = old;
                    old = verts_.size;

                    ApplyShadow(verts_, uvs_, cols_, offset, old, -corner2.x, corner2.y);

                    offset = old;
                    old = verts_.size;

                    ApplyShadow(verts_, uvs_, cols_, offset, old, corner2.x, corner2.y);

                    offset = old;
                    old = verts_.size;

                    ApplyShadow(verts_, uvs_, cols_, offset, old, -corner2.x, -corner2.y);
                }
            }
        }

        /// <summary>
        /// The pivot runs from 0 to 1 on each axis. A 100x20 size with pivot (0.5, 0.5) gives ox
        /// -50 and oy 10. The shift is rounded to whole units and applied to the vertices from
        /// start to the end of the list.
        /// </summary>
        protected Vector2 ApplyOffset(BetterList<Vector3> verts_, int start)
		{
			// Calculate the offset based on the current pivot
			Vector2 po = pivot_;

			float ox = Mathf.Lerp(0f, -mCalculatedSize.x, po.x);
			float oy = Mathf.Lerp(0f, mCalculatedSize.y, po.y);

            ox = Mathf.Round(ox);
            oy = Mathf.Round(oy);


            for (int i = start; i < verts_.size; ++i)
			{
                verts_.buffer[i].x += ox;
                verts_.buffer[i].y += oy;
            }
            return new Vector2(ox, oy);
		}

		/// <summary>
		/// The colour is effectColor multiplied component-wise by the frame colour, so frame alpha
		/// also fades the shadow. end is fixed by the caller, so the copies appended in this loop
		/// are not visited.
		/// </summary>
		void ApplyShadow (BetterList<Vector3> verts_, BetterList<Vector2> uvs_, BetterList<Color32> cols_, int start, int end, float x, float y)
		{
			Color c = effectColor_;

            c *= frameColor_;

			for (int i = start; i < end; ++i)
			{
				verts_.Add(verts_.buffer[i]);
				uvs_.Add(uvs_.buffer[i]);
				cols_.Add(cols_.buffer[i]);

                Vector3 v = verts_.buffer[i];
                v.x += x;
                v.y += y;

				verts_.buffer[i] = v;
				cols_.buffer[i] = c;
			}
		}

        /// <summary>
        /// Calculate offset required to wrap the specified text using the specified width.
        /// </summary>

        public int CalculateOffsetToFit(string text)
		{
			UpdateUIText();
			UIText.encoding = false;
			UIText.symbolStyle = UIText.SymbolStyle.None;
            return UIText.CalculateOffsetToFit(text);

		}

        /// <summary>
        /// Text wrapping functionality.
        /// </summary>

        public bool Wrap(string text, out string final)
		{
			return Wrap(text, out final, 1000000);
		}

		/// <summary>
		/// Text wrapping functionality.
		/// </summary>

		public bool Wrap(string text, out string final, int height)
		{
			UpdateUIText();
			UIText.rectHeight = height;
			return UIText.WrapText(text, out final);
		}

		/// <summary>
		/// Update the text's appearance by passing in all the required parameters.
		/// </summary>

		void UpdateUIText ()
		{

            UIText.fontSize = mPrintedSize;
            UIText.fontStyle = fontStyle_;
			UIText.rectWidth = Mathf.CeilToInt(frameSize_.x / frameScaleSize_.x);
			UIText.rectHeight = Mathf.CeilToInt(frameSize_.y / frameScaleSize_.y);
			UIText.gradient = applyGradient_;
			UIText.gradientTop = gradientTop_;
            UIText.gradientBottom = gradientBottom_;
			UIText.encoding = encoding_;
			UIText.premultiply = mPremultiply;
			UIText.maxLines = maxLineCount_;
			UIText.spacingX = spacingX_;
            UIText.spacingY = spacingY_;
			UIText.fontScale = mScale;

            UIText.dynamicFont = font;
            UIText.pixelDensity = 1;

            if (density_ != UIText.pixelDensity)
            {
                ProcessText(false);
                UIText.rectWidth = (int)(frameSize_.x / frameScaleSize_.x);
                UIText.rectHeight = (int)(frameSize_.y / frameScaleSize_.y);
            }

            UIText.alignment = textAlignment;

            UIText.Update();
		}

        /// <summary>
        /// A serialized font name is resolved to a font through setting_ by going through the
        /// fontName setter.
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            if (setting_ != null && !string.IsNullOrEmpty(fontName_))
            {
                fontName = fontName_;
            }
        }

        /// <summary>
        /// Registers the label in the list and the font count, then creates the mesh before any
        /// UpdateRender uses meshRender_.
        /// </summary>
        public override void OnEnable()
        {
            base.OnEnable();
            mList.Add(this);
            SetActiveFont(font);
            shouldBeProcessed = true;
            CreateRender();
            ProcessAndRequest();
        }

        /// <summary>
        /// Undoes OnEnable: it releases the font count, leaves the list and returns the mesh to
        /// RenderPool.
        /// </summary>
        public override void OnDisable()
        {
            base.OnDisable();
			SetActiveFont(null);
            mList.Remove(this);
            RenderPool.DeleteUIMesh(meshRender_);
            meshRender_ = null;
		}

        private void CreateRender()
        {
            if (meshRender_ == null)
            {
                meshRender_ = RenderPool.CreateUIMesh();
                meshRender_.gameObject.layer = base.gameObject.layer;
            }
        }

        /// <summary>
        /// Copies the transform and scales by frameScaleSize times the unit size of one pixel. The
        /// mesh is rebuilt only when the label is dirty or change flag 1, 16 or 8 is set. The
        /// material is reassigned only on flag 16 or FlagFont. When clipping, turning batch off
        /// keys the material by instance id instead of by clip data.
        /// </summary>
        public override void UpdateRender()
        {
            if (font_ == null)
                return;

            float s = UIMath.PixelToUnit(1);

            meshRender_.transform.position = transform.position;
            meshRender_.transform.rotation = transform.rotation;
            meshRender_.transform.localScale = new Vector3(frameScaleSize_.x * s, frameScaleSize_.y * s, 1);

            if ( shouldBeProcessed_ || IsChanged(1u, 16u, 8u))
            {
                meshRender_.Clear();
                FillMesh(meshRender_.verts, meshRender_.uvs, meshRender_.cols);
                meshRender_.sortingOrder = frameLayer_;

                if (IsChanged(16u, FlagFont))
                {
                    if (frameClip_)
                    {
                        UITools.tmpPB.Clear();
                        int clipId = GetClipData(UITools.tmpPB);
                        if (!batch_)
                            clipId = GetInstanceID();

                        meshRender_.material = UITools.GetFontMaterial(font_, true, clipId);
                        meshRender_.renderer.SetPropertyBlock(UITools.tmpPB);
                    }
                    else
                    {
                        meshRender_.material = UITools.GetFontMaterial(font_, false, 0);
                    }
                }



                meshRender_.UpdateMesh();
                shouldBeProcessed = false;
            }
        }

        /// <summary>
        /// Sets the label's text from the given value.
        /// </summary>
        public override void SetData(object data)
        {
            // Null is ignored. The value goes through the text setter, so text that has not
            // changed causes no reprocess.
            if (data != null)
            {
                this.text = data.ToString();
            }
        }


		/// <summary>
		/// Shadow adds one offset copy of the text; Outline adds four, one toward each diagonal.
		/// </summary>
		public enum Effect
		{
			None,
			Shadow,
			Outline,
		}

        /// <summary>
        /// What happens when the label's text gets too wide.
        /// </summary>

        public enum Overflow
        {
            /// <summary>
            /// In ProcessText, ShrinkContent lowers the scale until the text fits, and ClampContent
            /// wraps once at full size inside the frame.
            /// </summary>
            ShrinkContent,
            ClampContent,
            ResizeFreely,
			ResizeHeight,
        }
	}
}
