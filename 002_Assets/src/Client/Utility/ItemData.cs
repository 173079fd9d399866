/*
 * Holds one item's server fields plus a normal price parsed from the baseGem string.
 */
using System;
using System.Collections.Generic;

public class ItemData
{
	///
	///server passing client params
	///
    public int itemID = -1;
    public String itemName;
    public String description;
    public String itemType;
    public int points;
    public int itemCount;
    public int enable;


    public String baseGem;
    public int discount = 0;
    public int discountCountdown = 0;
    public int downCount = 0;

    private int mTimeStamp = 0;
    private int mPriceNormal = 0;

	private String costType = null;

	/// <summary>
	/// Must run before the price getters give meaningful values: a baseGem that is null or fails to
	/// parse leaves the normal price at 0, and costType stays null until this runs.
	/// </summary>
	public void FixData()
	{
        int.TryParse(this.baseGem, out this.mPriceNormal);

		this.costType = "Gem";
	}

	public String GetCostType()
	{
		return costType;
	}

	public int GetPriceNormal()
	{
		return mPriceNormal;
	}

	public int GetPriceSale()
	{
        bool atDiscount = false;
        return atDiscount ? mPriceNormal - discount : mPriceNormal;
	}

	/// <summary>
	/// A discount counts only while both its amount and its countdown are positive.
	/// </summary>
	public bool AtDiscount()
	{
        return discount > 0 && discountCountdown > 0;
	}
}

public class ItemDataList
{
	private List<ItemData> itemDataList = new List<ItemData>();
}
