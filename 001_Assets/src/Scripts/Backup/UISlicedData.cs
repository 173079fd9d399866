/*
 * Splits a sprite into the nine regions of a nine-slice layout and turns them into texture UV
 * rectangles. The border insets and the sprite's texture rect are both divided by pixelDensity, so
 * all the math runs in one scaled unit. GetSlicedRect picks one region by SpriteAlignment, and
 * GetUVRect divides it by the equally scaled texture size. A missing sprite yields an empty Rect.
 */
using UnityEngine;

public class UISlicedData : MonoBehaviour
{
	public Sprite sprite;
	/// <summary>
	/// Border insets in texture pixels, measured inward from each edge of the sprite's texture
	/// rect.
	/// </summary>
	public int left, top, right, bottom;
	
	public UISlicedData()
	{
	}
	
	//メインテクスチャを取得
	public Texture2D GetTexture()
	{
		return sprite != null ? sprite.texture : null;
	}
	
	//スプライトの解像度を調べる
	public float pixelDensity
	{
		get
		{
			if (sprite == null)
			{
				return 1;
			}
			// Pixels per world unit over 100: a 200 px wide sprite spanning 2 units gives
			// 200/2/100 = 1.
			return sprite.rect.width / sprite.bounds.size.x / 100.0f; 
		}
	}

	//スプライト左下基準の座標を調べる
	public Rect GetSlicedRect(SpriteAlignment sa)
	{
		if (sprite == null)
		{
			return new Rect();
		}
		// Origin is bottom-left, so top regions start at yMax minus the top inset.
		var rawRect = sprite.textureRect;
		rawRect.x /= pixelDensity;
		rawRect.y /= pixelDensity;
		rawRect.width /= pixelDensity;
		rawRect.height /= pixelDensity;
		var left = this.left / pixelDensity;
		var top = this.top / pixelDensity;
		var right = this.right / pixelDensity;
		var bottom = this.bottom / pixelDensity;		
		// Corner regions need positive insets that fit inside the rect. Side and center strips
		// need the opposite insets to sum to strictly less than the span; otherwise control falls
		// to the empty Rect below. For a 100x60 rect at density 1 with left 10 and top 20, TopLeft
		// is (0, 40, 10, 20).
		switch (sa)
		{
		case SpriteAlignment.TopLeft:
			if (left > 0 && top > 0 && left <= rawRect.width && top <= rawRect.height)
			{
				return new Rect(rawRect.xMin, rawRect.yMax - top, left, top);
			}
			break;
						
		case SpriteAlignment.TopCenter:
			if (top > 0 && top <= rawRect.height && left + right < rawRect.width)
			{
				return new Rect(rawRect.xMin + left, rawRect.yMax - top, rawRect.width - left - right, top);
			}
			break;

		case SpriteAlignment.TopRight:
			if (right > 0 && top > 0 && right <= rawRect.width && top <= rawRect.height)
			{
				return new Rect(rawRect.xMax - right, rawRect.yMax - top, right, top);
			}
			break;

		case SpriteAlignment.RightCenter:
			if (right > 0 && right <= rawRect.width && top + bottom < rawRect.height)
			{
				return new Rect(rawRect.xMax - right, rawRect.yMin + bottom, right, rawRect.height - top - bottom);
			}
			break;

		case SpriteAlignment.BottomRight:
			if (right > 0 && bottom > 0 && right <= rawRect.width && bottom <= rawRect.height)
			{
				return new Rect(rawRect.xMax - right, rawRect.yMin, right, bottom);
			}
			break;

		case SpriteAlignment.BottomCenter:
			if (bottom > 0 && bottom <= rawRect.height && left + right < rawRect.width)
			{
				return new Rect(rawRect.xMin + left, rawRect.yMin, rawRect.width - left - right, bottom);
			}
			break;

		case SpriteAlignment.BottomLeft:
			if (left > 0 && bottom > 0 && left <= rawRect.width && bottom <= rawRect.height)
			{
				return new Rect(rawRect.xMin, rawRect.yMin, left, bottom);
			}
			break;
						
		case SpriteAlignment.LeftCenter:
			if (left > 0 && left <= rawRect.width && top + bottom < rawRect.height)
			{
				return new Rect(rawRect.xMin, rawRect.yMin + bottom, left, rawRect.height - top - bottom);
			}
			break;

		case SpriteAlignment.Center:
			if (left + right < rawRect.width && top + bottom < rawRect.height)
			{
				return new Rect(rawRect.xMin + left, rawRect.yMin + bottom, rawRect.width - left - right, rawRect.height - top - bottom);
			}
			break;
		}
		return new Rect();
	}

	//UV座標を計算
	public Rect GetUVRect(SpriteAlignment sa)
	{
		if (sprite == null)
		{
			return new Rect();
		}
		
		Vector2 textureSize = new Vector2(sprite.texture.width, sprite.texture.height); 
		// The same density divides both sides, so the result is a plain texture fraction: a region
		// x of 64 px in a 256 px wide texture gives 0.25.
		textureSize /= pixelDensity;

		Rect rect = GetSlicedRect(sa);
		rect.x /= textureSize.x;
		rect.y /= textureSize.y;
		rect.width /= textureSize.x;
		rect.height /= textureSize.y;
		
		return rect;
	}
	
	/// <summary>
	/// Expects a rect already in GetSlicedRect's scaled units.
	/// </summary>
	public Rect RectToUV(Rect rect)
	{
		if (sprite == null)
		{
			return new Rect();
		}
		
		Vector2 textureSize = new Vector2(sprite.texture.width, sprite.texture.height); 
		textureSize /= pixelDensity;
		
		rect.x /= textureSize.x;
		rect.y /= textureSize.y;
		rect.width /= textureSize.x;
		rect.height /= textureSize.y;
		
		return rect;
	}
}
