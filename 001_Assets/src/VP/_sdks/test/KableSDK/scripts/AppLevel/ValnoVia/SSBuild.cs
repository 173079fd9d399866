/*
 * Holds build settings as a JSON object that stays empty until LoadInApp reads the Resources text
 * asset; the accessors read keys from it.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace ValnoVia
{
	// build settings shipped in the Resources file "SSBuild" (JSON object)
	public static class SSBuild
	{
		const string SETTINGS_FILE = "SSBuild";

		static JObject settings = new JObject();

		public static bool isDebug { get { return GetBool("isDebug"); } }

		public static string gameVersion { get { return settings.Value<string>("gameVersion"); } }

		public static void LoadInApp()
		{
			TextAsset ta = Resources.Load(SETTINGS_FILE, typeof(TextAsset)) as TextAsset;
			// A missing asset leaves the settings empty, while malformed JSON makes JObject.Parse
			// throw.
			settings = ta != null ? JObject.Parse(ta.text) : new JObject();
		}

		public static bool GetBool(string key)
		{
			// An absent key, or one set to null, reads as false.
			return settings.Value<bool?>(key) ?? false;
		}

		public static void DebugLog()
		{
			Debug.Log("SSBuild " + settings.ToString(Newtonsoft.Json.Formatting.None));
		}
	}
}
