// Stand-in for the ValnoVia local-push plugin (OS notifications): a desktop build keeps the scheduled pushes in a list
// and logs each one as "[Push] <time> <text>".
using System;
using System.Collections.Generic;

namespace ValnoVia.KPush
{
	public static class PushMgr
	{
		public static readonly List<KeyValuePair<DateTime, string>> localPushes = new List<KeyValuePair<DateTime, string>>();

		public static void init()
		{
		}

		public static void localPush(string text, DateTime time)
		{
			localPushes.Add(new KeyValuePair<DateTime, string>(time, text));
			UnityEngine.Debug.Log("[Push] " + time.ToString("yyyy-MM-dd HH:mm:ss") + " " + text);
		}

		public static void clearAllLocalPush()
		{
			localPushes.Clear();
		}
	}
}
