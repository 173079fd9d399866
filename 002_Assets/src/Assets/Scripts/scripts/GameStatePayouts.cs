// The gem-shop request id: PaymentState pushes itself on its reply event "payouts".
public class GameStatePayouts
{
	public const string StateName = "payouts";
}
