/*
 * Provides depth-first hierarchy searches, reparenting that keeps local transform values, lenient
 * integer reads from JSON, and a basic e-mail shape check.
 */
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace ZENLANIX
{
    public static class Util
    {
        /// <summary>
        /// The object itself is checked first, then each child's whole subtree in child order; the
        /// first match wins.
        /// </summary>
        public static T FindComponent<T>(GameObject go) where T : Component
        {
            if (go == null)
                return null;
            T c = go.GetComponent<T>();
            if (c != null)
                return c;
            for (int i = 0; i < go.transform.childCount; ++i)
            {
                c = FindComponent<T>(go.transform.GetChild(i).gameObject);
                if (c != null)
                    return c;
            }
            return null;
        }

        /// <summary>
        /// The object itself is not tested. Each child's name is checked before its descendants,
        /// and each subtree is finished before the next sibling.
        /// </summary>
        public static GameObject GetObject(GameObject go, string name)
        {
            if (go == null)
                return null;
            for (int i = 0; i < go.transform.childCount; ++i)
            {
                GameObject child = go.transform.GetChild(i).gameObject;
                if (child.name == name)
                    return child;
                child = GetObject(child, name);
                if (child != null)
                    return child;
            }
            return null;
        }

        /// <summary>
        /// Setting parent preserves the world pose by changing the local values, so the saved
        /// values are restored to keep, for example, a local position of (1,0,0) under the new
        /// parent.
        /// </summary>
        public static void Parent(GameObject parent, GameObject child)
        {
            Transform t = child.transform;
            Vector3 pos = t.localPosition;
            Quaternion rot = t.localRotation;
            Vector3 scale = t.localScale;
            t.parent = parent.transform;
            t.localPosition = pos;
            t.localRotation = rot;
            t.localScale = scale;
        }

        public static int ParseInt(JToken token, int def = 0)
        {
            if (token == null || token.Type == JTokenType.Null)
                return def;
            int v;
            if (token.Type == JTokenType.Integer || token.Type == JTokenType.Float)
                return token.Value<int>();
            // Text is parsed as an int, so "42" gives 42 while "4.2", "abc" or a boolean give def.
            return int.TryParse(token.ToString(), out v) ? v : def;
        }

        public static bool IsValidEmail(string email)
        {
            return !string.IsNullOrEmpty(email) && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}
