public class FTEMsgDef
{
	// FTE stage ids of canned messages (GameStateFTE.EmitFTEMsgs, FTEMessageRecord.SetFTEStep)
	public static class EventType
	{
		public const int FactionTip = 1;
	}
}
