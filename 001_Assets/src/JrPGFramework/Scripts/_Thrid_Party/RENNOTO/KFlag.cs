using System.Collections.Generic;

namespace RENNOTO
{
	// named flags of one value type; an unset flag reads as default(T)
	public class KFlag<T>
	{
		protected Dictionary<string, T> values = new Dictionary<string, T>();

		public T Get(string key)
		{
			T v;
			values.TryGetValue(key, out v);
			return v;
		}

		public void Push(string key, T value)
		{
			values[key] = value;
		}
	}
}
