public class FTE
{
	// FTE stage ids handed to GameStateFTE.EmitFTEMsgs(stage, step)
	public static class eFTEEvent
	{
		public const int Event_Button_Tap = 1;
	}
}
