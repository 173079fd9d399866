/// <summary>
/// Names two item type values, Ticket and ArenaOneDay, as integers.
/// </summary>
public enum ItemType
{
	Ticket = 3,
	ArenaOneDay = 9,
}
