/*
 * Hands out one shared KFlag<T> per value type and name, created on first request; the key
 * includes the type's full name, so the same name under int and under string gives separate flags.
 */
using System.Collections.Generic;

namespace RENNOTO
{
	public class BaseFlag
	{
		static Dictionary<string, object> instances = new Dictionary<string, object>();

		public static KFlag<T> GetInstance<T>(string name)
		{
			string key = typeof(T).FullName + "/" + name;
			object flag;
			if (!instances.TryGetValue(key, out flag)) {
				flag = new KFlag<T>();
				instances[key] = flag;
			}
			return (KFlag<T>)flag;
		}
	}
}
