/*
 * Unity logging with optional string.Format arguments.
 */
namespace ValnoVia.Util
{
	public static class KDebug
	{
		public static void Log(string format, params object[] args)
		{
			UnityEngine.Debug.Log(Format(format, args));
		}

		public static void LogError(string format, params object[] args)
		{
			UnityEngine.Debug.LogError(Format(format, args));
		}

		static string Format(string format, object[] args)
		{
			// Without args the text is logged as it is, so literal braces need no escaping.
			return (args == null || args.Length == 0) ? format : string.Format(format, args);
		}
	}
}
