/// <summary>
/// 每個角色的Crest設定
/// </summary>
public class CrestSetting
{
	/// <summary>
	/// Five catalogue ids that together describe one crest; the no-argument constructor sets them
	/// all to 0.
	/// </summary>
	public int crestShapeID;
	public int crestStyleID;
	public int crestEmblemID;
	public int crestBaseColorID;
	public int crestPrimaryColorID;

	/// <summary>
	/// Arguments are stored in the order shape, style, emblem, base color, primary color.
	/// </summary>
	public CrestSetting(int shape, int style, int emblem, int baseColor, int primaryColor)
	{
		this.crestShapeID = shape;
		this.crestStyleID = style;
		this.crestEmblemID = emblem;
		this.crestBaseColorID = baseColor;
		this.crestPrimaryColorID = primaryColor;
	}

	public CrestSetting()
	{
		this.crestShapeID = 0;
		this.crestStyleID = 0;
		this.crestEmblemID = 0;
		this.crestBaseColorID = 0;
		this.crestPrimaryColorID = 0;
	}

	/// <summary>
	/// True only when all five ids match. other must be non-null, since its fields are read
	/// directly.
	/// </summary>
	public bool IsEqual(CrestSetting other)
	{
		return	this.crestShapeID == other.crestShapeID &&
				this.crestStyleID == other.crestStyleID &&
				this.crestEmblemID == other.crestEmblemID &&
				this.crestBaseColorID == other.crestBaseColorID &&
				this.crestPrimaryColorID == other.crestPrimaryColorID;
	}

	/// <summary>
	/// Overwrites this instance's five ids with those of other instead of returning a new object,
	/// so IsEqual(other) is true afterwards.
	/// </summary>
	public void Clone(CrestSetting other)
	{
		this.crestShapeID = other.crestShapeID;
		this.crestStyleID = other.crestStyleID;
		this.crestEmblemID = other.crestEmblemID;
		this.crestBaseColorID = other.crestBaseColorID;
		this.crestPrimaryColorID = other.crestPrimaryColorID;
	}
}

/// <summary>
/// 每個角色的Crest形狀列表
/// </summary>
public class CrestShapeList
{
	/// <summary>
	/// Created empty at construction, so callers can add entries without a null check.
	/// </summary>
	public System.Collections.Generic.List<GDS_CrestShape> list = new System.Collections.Generic.List<GDS_CrestShape>();
}

/// <summary>
/// 每個角色的Crest規格列表
/// </summary>
public class CrestStyleList
{
	public System.Collections.Generic.List<GDS_CrestStyle> list = new System.Collections.Generic.List<GDS_CrestStyle>();
}

/// <summary>
/// 每個角色的Crest盾牌列表
/// </summary>
public class CrestEmblemList
{
	public System.Collections.Generic.List<GDS_CrestEmblem> list = new System.Collections.Generic.List<GDS_CrestEmblem>();
}
	
/// <summary>
///  每個角色的Crest顏色列表
/// </summary>
public class CrestColorList
{
	public System.Collections.Generic.List<GDS_CrestColor> list = new System.Collections.Generic.List<GDS_CrestColor>();
}
