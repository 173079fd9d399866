// The inventory-use request/event id (ItemUtil sends "inventoryUse" when a battleId is given).
public class GameStateUseInventory
{
	public const string StateName = "inventoryUse";
}
