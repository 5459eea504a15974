// Stand-in for PlayFab.Json (PlayFab's bundled SimpleJson): JsonObject, JsonArray,
// PlayFabSimpleJson and SimpleJsonInstance. Whole numbers parse as ulong (negative: long), others
// as double; DeserializeObject<T> honours [JsonProperty(PropertyName = ...)].
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace PlayFab.Json
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class JsonProperty : Attribute
    {
        public string PropertyName;
    }

    /// <summary>
    /// ToString here gives only the type name, unlike SimpleJson's JsonObject, whose ToString
    /// returns the object serialized as JSON text.
    /// </summary>
    public class JsonObject : Dictionary<string, object> { }

    /// <summary>
    /// ToString here gives only the type name, unlike SimpleJson's JsonArray, whose ToString
    /// returns the array serialized as JSON text.
    /// </summary>
    public class JsonArray : List<object> { }

    public class SimpleJsonInstance
    {
        public T DeserializeObject<T>(string json) => PlayFabSimpleJson.DeserializeObject<T>(json);
        public object DeserializeObject(string json) => PlayFabSimpleJson.DeserializeObject(json);
        public string SerializeObject(object obj) => PlayFabSimpleJson.SerializeObject(obj);
    }

    public static class PlayFabSimpleJson
    {
        public static object DeserializeObject(string json)
        {
            var i = 0;
            var value = Parse(json, ref i);
            SkipSpace(json, ref i);
            if (i != json.Length) throw new FormatException("Unexpected text after JSON at " + i);
            return value;
        }

        public static T DeserializeObject<T>(string json) => (T)ConvertTo(DeserializeObject(json), typeof(T));

        public static object DeserializeObject(string json, Type type) => ConvertTo(DeserializeObject(json), type);

        public static string SerializeObject(object obj)
        {
            var sb = new StringBuilder();
            Write(sb, obj);
            return sb.ToString();
        }

        private static void SkipSpace(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
        }

        private static object Parse(string s, ref int i)
        {
            SkipSpace(s, ref i);
            if (i >= s.Length) throw new FormatException("Unexpected end of JSON");
            var c = s[i];
            if (c == '{')
            {
                var obj = new JsonObject();
                i++;
                SkipSpace(s, ref i);
                if (s[i] == '}') { i++; return obj; }
                while (true)
                {
                    SkipSpace(s, ref i);
                    var key = (string)Parse(s, ref i);
                    SkipSpace(s, ref i);
                    if (s[i++] != ':') throw new FormatException("Expected ':' at " + (i - 1));
                    obj[key] = Parse(s, ref i);
                    SkipSpace(s, ref i);
                    if (s[i] == ',') { i++; continue; }
                    if (s[i++] == '}') return obj;
                    throw new FormatException("Expected ',' or '}' at " + (i - 1));
                }
            }
            if (c == '[')
            {
                var arr = new JsonArray();
                i++;
                SkipSpace(s, ref i);
                if (s[i] == ']') { i++; return arr; }
                while (true)
                {
                    arr.Add(Parse(s, ref i));
                    SkipSpace(s, ref i);
                    if (s[i] == ',') { i++; continue; }
                    if (s[i++] == ']') return arr;
                    throw new FormatException("Expected ',' or ']' at " + (i - 1));
                }
            }
            if (c == '"')
            {
                var sb = new StringBuilder();
                i++;
                while (s[i] != '"')
                {
                    if (s[i] == '\\')
                    {
                        i++;
                        var e = s[i++];
                        switch (e)
                        {
                            case 'n': sb.Append('\n'); break;
                            case 't': sb.Append('\t'); break;
                            case 'r': sb.Append('\r'); break;
                            case 'b': sb.Append('\b'); break;
                            case 'f': sb.Append('\f'); break;
                            case 'u': sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber)); i += 4; break;
                            default: sb.Append(e); break;
                        }
                    }
                    else sb.Append(s[i++]);
                }
                i++;
                return sb.ToString();
            }
            if (s.Length - i >= 4 && s.Substring(i, 4) == "true") { i += 4; return true; }
            if (s.Length - i >= 5 && s.Substring(i, 5) == "false") { i += 5; return false; }
            if (s.Length - i >= 4 && s.Substring(i, 4) == "null") { i += 4; return null; }
            var start = i;
            while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
            var number = s.Substring(start, i - start);
            if (number.Length == 0) throw new FormatException("Unexpected character '" + c + "' at " + start);
            if (number.IndexOfAny(new[] { '.', 'e', 'E' }) < 0)
            {
                if (number[0] == '-') return long.Parse(number, CultureInfo.InvariantCulture);
                return ulong.Parse(number, CultureInfo.InvariantCulture);
            }
            return double.Parse(number, CultureInfo.InvariantCulture);
        }

        private static object ConvertTo(object value, Type type)
        {
            if (type == typeof(object)) return value;
            if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value) && (type == value.GetType() || !(value is IList) && !(value is IDictionary))) return value;
            var nullable = Nullable.GetUnderlyingType(type);
            if (nullable != null) return ConvertTo(value, nullable);
            if (type == typeof(string)) return Convert.ToString(value, CultureInfo.InvariantCulture);
            if (type.IsEnum) return value is string name ? Enum.Parse(type, name) : Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (type.IsPrimitive || type == typeof(decimal)) return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            if (type.IsArray && value is IList arr)
            {
                var result = Array.CreateInstance(type.GetElementType(), arr.Count);
                for (var i = 0; i < arr.Count; i++) result.SetValue(ConvertTo(arr[i], type.GetElementType()), i);
                return result;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && value is IList items)
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in items) list.Add(ConvertTo(item, type.GetGenericArguments()[0]));
                return list;
            }
            if (value is JsonObject obj)
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
                {
                    var dict = (IDictionary)Activator.CreateInstance(type);
                    foreach (var p in obj) dict[p.Key] = ConvertTo(p.Value, type.GetGenericArguments()[1]);
                    return dict;
                }
                var instance = Activator.CreateInstance(type, true);
                foreach (var member in type.GetMembers(BindingFlags.Instance | BindingFlags.Public))
                {
                    var key = member.GetCustomAttribute<JsonProperty>()?.PropertyName ?? member.Name;
                    if (!obj.TryGetValue(key, out var v)) continue;
                    if (member is FieldInfo f && !f.IsInitOnly) f.SetValue(instance, ConvertTo(v, f.FieldType));
                    else if (member is PropertyInfo p && p.CanWrite) p.SetValue(instance, ConvertTo(v, p.PropertyType));
                }
                return instance;
            }
            throw new InvalidCastException("Can't read " + value.GetType().Name + " as " + type.Name);
        }

        private static void Write(StringBuilder sb, object v)
        {
            switch (v)
            {
                case null: sb.Append("null"); return;
                case string s:
                    sb.Append('"');
                    foreach (var ch in s)
                    {
                        if (ch == '"' || ch == '\\') sb.Append('\\').Append(ch);
                        else if (ch == '\n') sb.Append("\\n");
                        else if (ch < ' ') sb.Append("\\u").Append(((int)ch).ToString("x4"));
                        else sb.Append(ch);
                    }
                    sb.Append('"');
                    return;
                case bool b: sb.Append(b ? "true" : "false"); return;
                case Enum e: sb.Append(Convert.ToInt64(e)); return;
                case DateTime d: Write(sb, d.ToString("o", CultureInfo.InvariantCulture)); return;
                case IDictionary dict:
                    sb.Append('{');
                    var first = true;
                    foreach (DictionaryEntry p in dict)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        Write(sb, p.Key.ToString());
                        sb.Append(':');
                        Write(sb, p.Value);
                    }
                    sb.Append('}');
                    return;
                case IEnumerable list:
                    sb.Append('[');
                    var firstItem = true;
                    foreach (var item in list)
                    {
                        if (!firstItem) sb.Append(',');
                        firstItem = false;
                        Write(sb, item);
                    }
                    sb.Append(']');
                    return;
                case IFormattable n when v.GetType().IsPrimitive || v is decimal:
                    sb.Append(n.ToString(null, CultureInfo.InvariantCulture));
                    return;
            }
            sb.Append('{');
            var firstMember = true;
            foreach (var member in v.GetType().GetMembers(BindingFlags.Instance | BindingFlags.Public))
            {
                object value;
                if (member is FieldInfo f) value = f.GetValue(v);
                else if (member is PropertyInfo p && p.CanRead && p.GetIndexParameters().Length == 0) value = p.GetValue(v);
                else continue;
                if (value == null) continue;
                if (!firstMember) sb.Append(',');
                firstMember = false;
                Write(sb, member.GetCustomAttribute<JsonProperty>()?.PropertyName ?? member.Name);
                sb.Append(':');
                Write(sb, value);
            }
            sb.Append('}');
        }
    }
}
