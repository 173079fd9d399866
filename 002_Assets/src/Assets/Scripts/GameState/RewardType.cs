// reward "type": 1 item, 2 card, 3 resource (as CommonItemDataLink shows them), 4 a battle unlock
public enum RewardType
{
	item = 1,
	card = 2,
	resource = 3,
	battler = 4,
}
