/*
 * Subclasses turn a path into segments with ParsePath, walk them with Walk and Child, and write
 * the last one with SetChild. Child and SetChild each handle Newtonsoft tokens, lists,
 * dictionaries, and plain objects through reflection on fields and properties. ConvertTo and
 * ToToken bridge between the stored shape and the type a caller asks for or assigns. After a
 * write, NotifyChanged hands the whole store to every subscriber, and each subscriber re-reads its
 * own path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZENLANIX.DS
{
    // A named store; values are read and written by a path such as "items[2].itemCount" ("" is the whole store).
    public abstract class DataStore
    {
        /// <summary>
        /// The id is the key DataStoreManager registers the store under.
        /// </summary>
        public string id;
        private List<DataSubscriber> subscribers_ = new List<DataSubscriber>();

        protected DataStore(string id)
        {
            this.id = id;
        }

        public abstract object GetValue(string path);
        public abstract void SetValue(string path, object value);

        /// <summary>
        /// A missing path yields null, which ConvertTo turns into default(T), so
        /// GetValue&lt;int&gt;("nope") returns 0.
        /// </summary>
        public T GetValue<T>(string path)
        {
            return (T)ConvertTo(GetValue(path), typeof(T));
        }

        /// <summary>
        /// The path argument is not used to filter subscribers. Iterating a copy lets a subscriber
        /// add or remove subscribers inside its callback, and destroyed components, which compare
        /// equal to null, are dropped here.
        /// </summary>
        public void NotifyChanged(object path)
        {
            foreach (var s in subscribers_.ToArray())
            {
                if (s == null)
                    subscribers_.Remove(s);
                else
                    s.OnDataChanged(this);
            }
        }

        public void AddSubscriber(DataSubscriber s)
        {
            // The Contains check means a subscriber is notified once per change, however often it
            // subscribes.
            if (!subscribers_.Contains(s))
                subscribers_.Add(s);
        }

        public void RemoveSubscriber(DataSubscriber s)
        {
            subscribers_.Remove(s);
        }

        /// <summary>
        /// For example, "items[2].itemCount" gives ["items", 2, "itemCount"] and "a[0][1]" gives
        /// ["a", 0, 1]. A null or empty path gives no segments, meaning the root. A non-numeric
        /// index makes int.Parse throw.
        /// </summary>
        protected static List<object> ParsePath(string path)
        {
            var segs = new List<object>();
            if (string.IsNullOrEmpty(path))
                return segs;
            foreach (var part in path.Split('.'))
            {
                int b = part.IndexOf('[');
                string name = b < 0 ? part : part.Substring(0, b);
                // A part that starts with '[' adds only its indexes and no name segment.
                if (name.Length > 0)
                    segs.Add(name);
                while (b >= 0)
                {
                    int e = part.IndexOf(']', b);
                    segs.Add(int.Parse(part.Substring(b + 1, e - b - 1)));
                    // The search resumes after the closing bracket, so chained indexes in one part
                    // are all collected.
                    b = part.IndexOf('[', e);
                }
            }
            return segs;
        }

        /// <summary>
        /// Only the first count segments are applied, and the walk stops with null at the first
        /// missing node; subclasses pass Count - 1 to reach a parent.
        /// </summary>
        protected static object Walk(object node, List<object> segs, int count)
        {
            for (int i = 0; i < count && node != null; ++i)
                node = Child(node, segs[i]);
            return node;
        }

        /// <summary>
        /// The lookup order is JSON token, then list index, then dictionary key, then field, then
        /// property. An out-of-range index or a missing member returns null instead of throwing,
        /// and an int segment on a JObject is looked up as its text, so [2] reads key "2".
        /// </summary>
        protected static object Child(object node, object seg)
        {
            var tok = node as JToken;
            if (tok != null)
            {
                if (tok is JArray && seg is int)
                {
                    int i = (int)seg;
                    return i >= 0 && i < ((JArray)tok).Count ? tok[i] : null;
                }
                return tok is JObject ? ((JObject)tok)[seg.ToString()] : null;
            }
            if (seg is int)
            {
                var list = node as IList;
                int i = (int)seg;
                return list != null && i >= 0 && i < list.Count ? list[i] : null;
            }
            string name = (string)seg;
            var dict = node as IDictionary;
            if (dict != null)
                return dict.Contains(name) ? dict[name] : null;
            // Non-public instance members are included, static ones are not, and a field wins over
            // a property with the same name.
            var f = node.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (f != null)
                return f.GetValue(node);
            var p = node.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            // Indexers are excluded because they need arguments.
            if (p != null && p.GetIndexParameters().Length == 0)
                return p.GetValue(node, null);
            return null;
        }

        /// <summary>
        /// This is the write counterpart of Child, converting value to the destination's type.
        /// </summary>
        protected static void SetChild(object node, object seg, object value)
        {
            var tok = node as JToken;
            if (tok != null)
            {
                JToken v = ToToken(value);
                if (tok is JArray && seg is int)
                {
                    var arr = (JArray)tok;
                    // A JSON array is padded with nulls up to the index; for example, writing
                    // index 3 into a one-element array leaves indexes 1 and 2 null.
                    while (arr.Count <= (int)seg)
                        arr.Add(JValue.CreateNull());
                    arr[(int)seg] = v;
                }
                else if (tok is JObject)
                    ((JObject)tok)[seg.ToString()] = v;
                // A token that is neither an indexed array nor an object, such as a JValue, is
                // left unchanged.
                return;
            }
            if (seg is int)
            {
                // Plain lists are not padded, so an index at or beyond Count throws. The element
                // type comes from the array type or the first generic argument, and falls back to
                // object.
                var list = (IList)node;
                Type et = list.GetType().IsArray ? list.GetType().GetElementType()
                    : (list.GetType().IsGenericType ? list.GetType().GetGenericArguments()[0] : typeof(object));
                list[(int)seg] = ConvertTo(value, et);
                return;
            }
            string name = (string)seg;
            var dict = node as IDictionary;
            if (dict != null)
            {
                // A generic dictionary's value type is its second type argument; a non-generic
                // dictionary gets the value unconverted.
                Type[] args = dict.GetType().IsGenericType ? dict.GetType().GetGenericArguments() : null;
                dict[name] = ConvertTo(value, args != null && args.Length == 2 ? args[1] : typeof(object));
                return;
            }
            var f = node.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (f != null)
            {
                f.SetValue(node, ConvertTo(value, f.FieldType));
                return;
            }
            var p = node.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            // A read-only property or an unknown name makes the write do nothing.
            if (p != null && p.CanWrite)
                p.SetValue(node, ConvertTo(value, p.PropertyType), null);
        }

        /// <summary>
        /// Text that starts with { or [ after leading whitespace is parsed as JSON, so "[1,2]"
        /// becomes an array while "[oops" stays a string value. A token argument is returned as is.
        /// </summary>
        protected static JToken ToToken(object value)
        {
            if (value == null)
                return JValue.CreateNull();
            var tok = value as JToken;
            if (tok != null)
                return tok;
            var s = value as string;
            if (s != null)
            {
                string t = s.TrimStart();
                if (t.StartsWith("{") || t.StartsWith("["))
                {
                    try { return JToken.Parse(s); }
                    catch (JsonException) { }
                }
                return new JValue(s);
            }
            return JToken.FromObject(value);
        }

        /// <summary>
        /// Null becomes default for value types, so ConvertTo(null, typeof(int)) gives 0, and a
        /// JSON null token is treated the same way. A string headed for a non-primitive type goes
        /// through ToToken, so JSON text can become an object. Primitives use Convert.ChangeType
        /// with the invariant culture, so "3.5" becomes 3.5 as a double. Enums skip ChangeType and
        /// are converted by Newtonsoft.
        /// </summary>
        protected static object ConvertTo(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value == null && type.IsValueType ? Activator.CreateInstance(type) : value;
            var tok = value as JToken;
            if (tok != null)
                return tok.Type == JTokenType.Null ? ConvertTo(null, type) : tok.ToObject(type);
            if (value is string && type != typeof(string) && !type.IsPrimitive)
                return ToToken(value).ToObject(type);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type) && !type.IsEnum)
                return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
            return JToken.FromObject(value).ToObject(type);
        }
    }
}
