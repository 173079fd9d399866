// Stand-in for the ValnoVia native text-input plugin (iOS keyboard over the game): a desktop build opens no native input.
namespace ValnoVia.NewInput
{
	public static class KInputMgr
	{
		public static void openInput(IKInputTarget target, KInputParameter param)
		{
		}

		public static void closeInput()
		{
		}
	}
}
