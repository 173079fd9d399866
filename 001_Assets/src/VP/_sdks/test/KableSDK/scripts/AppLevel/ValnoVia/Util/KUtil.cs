/*
 * Small helpers for an MD5 hex digest, byte dumps, Unix time, removing UTF-16 surrogates and JSON
 * serialization.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace ValnoVia.Util
{
	public static class KUtil
	{
		public static string getMD5Hash(string input)
		{
			byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(input));
			// Lowercase hex of the 16-byte digest, so always 32 characters.
			return Convert.ToHexString(hash).ToLowerInvariant();
		}

		public static string Hex2Str(byte[] data)
		{
			return Hex2Str(data, 0, data.Length);
		}

		public static string Hex2Str(byte[] data, int index, int length)
		{
			// The bytes 0x0A 0xFF read as "0A FF": hex pairs separated by spaces.
			return BitConverter.ToString(data, index, length).Replace("-", " ");
		}

		// seconds since 1970-01-01 UTC
		public static long getUTCTime()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}

		// drops the characters that take 4 bytes in UTF-8 (outside the BMP), which a utf8 (3-byte) store refuses
		public static string filterInvalidUTF83Char(string s)
		{
			if (s == null) return null;
			StringBuilder sb = new StringBuilder(s.Length);
			foreach (char c in s) {
				// Drops both halves of each surrogate pair, and any lone surrogate too.
				if (!char.IsSurrogate(c)) sb.Append(c);
			}
			return sb.ToString();
		}

		public static string toJson(this object o)
		{
			return Newtonsoft.Json.JsonConvert.SerializeObject(o);
		}
	}
}
