/*
 * Looks up a localized string by key in the string data store and optionally formats it with the
 * given arguments.
 */
using ZENLANIX;
using FC.DS;
using ZENLANIX.Net;
using Newtonsoft.Json.Linq;
using UnityEngine;

public static class StringUtil
{
    public static string GetString(string key,params object[] args)
    {
        if(string.IsNullOrEmpty(key))
        {
            return string.Empty;
        }

        // Keys are lowercased before lookup, so callers may pass mixed case.
        key = key.ToLower();

        object obj = Facade.Instance.dataStoreManager.GetValue("string", key);
        string result = string.Empty;
        if (obj != null && obj is JValue)
        {
            result = obj.ToString();
        }
        if (!string.IsNullOrEmpty(result))
        {
            // In string test mode, found strings get a "$" prefix, and missing ones come back as
            // "@" plus the key.
            if (GameStateSelectServer.stringTest)
            {
                if (args == null || args.Length == 0)
                {
                    return "$" + result;
                }
                else
                {
                    return "$" + string.Format(result, args);
                }
            }

            if (args == null || args.Length == 0)
            {
                return result;
            }
            else
            {
                // string.Format throws if the text refers to more arguments than were passed.
                return string.Format(result, args);
            }
        }

        if (GameStateSelectServer.stringTest)
        {
            return "@" + key;
        }
        // A missing or non-JValue entry returns the lowercased key itself.
        return key;
    }
}
