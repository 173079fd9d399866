namespace ValnoVia.Net
{
	// the lower-case and upper-case names are other names the game's code uses for the same states
	public enum KSocketStatus
	{
		None,
		WaitingConnect,
		Connecting,
		Connected,
		Disconnecting,
		Disconnected,
		ServerDown,
		AUTH_SUCCESS,
		waiting = WaitingConnect,
		conneced = Connected,
		OPEN = Connected,
		CONNECT_S = Connected,
		CLOSED = Disconnected
	}
}
