/// <summary>
/// Config rows behind the enhance and evolve maths: per-star rarity costs and base exp, and
/// per-level grow data with exp and feeder prices for each star. The star columns 1 to 8 are used
/// when above 0, otherwise the plain exp or feederprice. Also here are evolve-level base exp and
/// special-enhance rows that add levels or exp directly.
/// </summary>
public class GDS_RareVO{
	public int Star;
	public float BaseExp;
	public float BasePrice;
	public float BaseMergeCost;
	public float BaseEvolveCost;
}

public class GDS_GrowVO{
	public int Level;
	public float exp;
	public float sellPrice;
	public string Type1_grow;
	public string Type1_trans;
	public string Type2_grow;
	public string Type2_trans;
	public float fatherprice;
	public float motherprice;
	public float targetprice;
	public float feederprice;
	
	public float exp1;
	public float exp2;
	public float exp3;
	public float exp4;
	public float exp5;
	public float exp6;
	public float exp7;
	public float exp8;
	
	public float feederprice1;
	public float feederprice2;
	public float feederprice3;
	public float feederprice4;
	public float feederprice5;
	public float feederprice6;
	public float feederprice7;
	public float feederprice8;
}

public class GDS_CardEvloveLevelVO{
	public int level;
	public float BaseExp;
	public float sellPrice;
}

public class GDS_SpecialEnhanceVO
{
	public int switchSpecial;
	public int addLvl;
	public int addExp;
}
