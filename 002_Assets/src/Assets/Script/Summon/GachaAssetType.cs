// asset "type" of a reward or gacha asset: 1 item, 2 card, 3 resource (CommonItemDataLink)
public enum GachaAssetType
{
	ITEM = 1,
	CARD = 2,
	RESOURCE = 3,
}
