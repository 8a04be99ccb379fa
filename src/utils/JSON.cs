using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine;

namespace utils
{
    /// <summary>
    /// Entry point for reading JSON text into a tree of JSONNode.
    /// </summary>
    public static class JSON
    {
        /// <summary>
        /// Same as JSONNode.Parse.
        /// </summary>
        public static JSONNode Parse(string text)
        {
            return JSONNode.Parse(text);
        }
    }

    /// <summary>
    /// A node of a JSON tree, read with getters that never fail on missing data: each getter takes
    /// the value to return when the key is missing, holds JSON null or cannot be read as the type
    /// asked for. Scalars are kept as text, so a number written as a string ("25") reads as a
    /// number and a number reads as text with GetKey.
    /// A plain JSONNode is an object node (a blank level cell is <c>new JSONNode()</c>, which the
    /// editor may fill with Add); JSONClass is the same object under the name the level editor
    /// builds with, JSONArray is a list, and the scalar values derive from it too.
    /// </summary>
    public class JSONNode
    {
        private static readonly JsonDocumentOptions ParseOptions = new JsonDocumentOptions
        {
            AllowTrailingCommas = true,
            CommentHandling = JsonCommentHandling.Skip
        };

        private static readonly JsonWriterOptions WriteOptions = new JsonWriterOptions
        {
            // Keeps Cyrillic, Chinese and quotes readable in the written files ("\"" instead of
            // "\u0022"); control characters are still escaped.
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        private static readonly char[] StrSeparators = { ',' };
        private static readonly char[] NumberSeparators = { ',', ';', ':', ' ', '\t' };

        /// <summary>
        /// The object's members in the order they were read or added; made on the first Add.
        /// </summary>
        private OrderedDictionary<string, JSONNode> _children;

        /// <summary>
        /// Reads JSON text (comments and trailing commas allowed). Empty or missing text gives an
        /// empty node, on which every getter returns its default; text that is not JSON throws a
        /// FormatException.
        /// </summary>
        public static JSONNode Parse(string text)
        {
            if (text != null)
                text = text.TrimStart('\uFEFF');
            if (string.IsNullOrWhiteSpace(text))
                return new JSONNode();

            try
            {
                using (JsonDocument document = JsonDocument.Parse(text, ParseOptions))
                {
                    return FromElement(document.RootElement);
                }
            }
            catch (JsonException e)
            {
                throw new FormatException("Not valid JSON: " + e.Message, e);
            }
        }

        private static JSONNode FromElement(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    JSONClass obj = new JSONClass();
                    foreach (JsonProperty property in element.EnumerateObject())
                        obj.Add(property.Name, FromElement(property.Value));
                    return obj;

                case JsonValueKind.Array:
                    JSONArray array = new JSONArray();
                    foreach (JsonElement item in element.EnumerateArray())
                        array.Add(FromElement(item));
                    return array;

                case JsonValueKind.String:
                    return JSONValue.FromString(element.GetString());

                case JsonValueKind.Number:
                    return JSONValue.FromNumber(element.GetRawText());

                case JsonValueKind.True:
                    return JSONValue.FromBool(true);

                case JsonValueKind.False:
                    return JSONValue.FromBool(false);

                default:
                    return JSONValue.Null();
            }
        }

        #region Conversions

        public static implicit operator JSONNode(string value)
        {
            return value == null ? JSONValue.Null() : JSONValue.FromString(value);
        }

        public static implicit operator JSONNode(int value)
        {
            return JSONValue.FromNumber(value.ToString(CultureInfo.InvariantCulture));
        }

        public static implicit operator JSONNode(bool value)
        {
            return JSONValue.FromBool(value);
        }

        /// <summary>
        /// The node's Value; a null node gives null.
        /// </summary>
        public static explicit operator string(JSONNode node)
        {
            return node == null ? null : node.Value;
        }

        #endregion

        #region Node

        /// <summary>
        /// The member under key, or null when it is missing or holds JSON null (always null on
        /// arrays and scalars).
        /// </summary>
        public JSONNode this[string key]
        {
            get { return GetNode(key); }
        }

        /// <summary>
        /// A scalar's text: the string itself, a number as written ("25", "1.5"), "true" or
        /// "false". Objects, arrays and JSON null give an empty string.
        /// </summary>
        public virtual string Value
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// This node when it is an array, otherwise an empty array.
        /// </summary>
        public JSONArray AsArray
        {
            get { return this as JSONArray ?? new JSONArray(); }
        }

        /// <summary>
        /// True only for a JSON null value.
        /// </summary>
        internal virtual bool IsNull
        {
            get { return false; }
        }

        /// <summary>
        /// Sets the member key, replacing an earlier value under the same key; a null value is
        /// stored as JSON null. Only objects have members: arrays and scalars throw.
        /// </summary>
        public virtual void Add(string key, JSONNode value)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));
            if (_children == null)
                _children = new OrderedDictionary<string, JSONNode>();
            _children[key] = value ?? JSONValue.Null();
        }

        /// <summary>
        /// Removes the member key; nothing happens when it is missing.
        /// </summary>
        public void Remove(string key)
        {
            if (_children != null && key != null)
                _children.Remove(key);
        }

        /// <summary>
        /// The member under key, or null when it is missing or holds JSON null.
        /// </summary>
        public JSONNode GetNode(string key)
        {
            JSONNode node;
            if (_children != null && key != null && _children.TryGetValue(key, out node) && !node.IsNull)
                return node;
            return null;
        }

        #endregion

        #region Getters

        /// <summary>
        /// The member as text: a string, a number as written, "true"/"false", or the JSON text
        /// of an object or array. Missing or null gives def.
        /// </summary>
        public string GetKey(string key, string def = "")
        {
            JSONNode node = GetNode(key);
            return node == null ? def : node.Text;
        }

        /// <summary>
        /// The member as a whole number; a number in a string ("12") is read too, a fractional
        /// one is cut toward zero, true/false give 1/0. Anything else gives def.
        /// </summary>
        public int GetInt(string key, int def = 0)
        {
            long value;
            if (TryGetLong(key, out value) && value >= int.MinValue && value <= int.MaxValue)
                return (int)value;
            return def;
        }

        /// <summary>
        /// The member as a long, read like GetInt.
        /// </summary>
        public long GetLong(string key, long def)
        {
            long value;
            return TryGetLong(key, out value) ? value : def;
        }

        /// <summary>
        /// The member as a decimal number, also from a string ("1.5"); true/false give 1/0.
        /// </summary>
        public float GetFloat(string key, float def)
        {
            JSONNode node = GetNode(key);
            double value;
            if (node != null && node.TryGetDouble(out value))
                return (float)value;
            return def;
        }

        /// <summary>
        /// The member as a flag: true/false, "true"/"false" in any case, or a number where
        /// anything but zero is true.
        /// </summary>
        public bool GetBool(string key, bool def)
        {
            JSONNode node = GetNode(key);
            bool value;
            if (node != null && node.TryGetBool(out value))
                return value;
            return def;
        }

        /// <summary>
        /// The member as an enum member, written as its name ("Sprite", any letter case) or its
        /// number. An unknown name gives def.
        /// </summary>
        public T GetEnum<T>(string key, T def) where T : struct, Enum
        {
            JSONNode node = GetNode(key);
            T value;
            if (node != null && TextValue.TryParseEnum(node.Value, out value))
                return value;
            return def;
        }

        /// <summary>
        /// The member when it is an array, otherwise a new empty array, so callers can loop over
        /// Count without a check.
        /// </summary>
        public JSONArray GetArray(string key)
        {
            return GetNode(key) as JSONArray ?? new JSONArray();
        }

        /// <summary>
        /// The member as a list of strings: each item of an array, or the parts of a
        /// comma-separated string ("a, b" gives "a" and "b"; "" gives one empty string). The
        /// list is padded with def up to n items, so a missing key gives n copies of def.
        /// </summary>
        public string[] GetStrArray(string key, string def, int n = 1)
        {
            List<string> result = new List<string>();
            JSONNode node = GetNode(key);
            JSONArray array = node as JSONArray;
            if (array != null)
            {
                for (int i = 0; i < array.Count; i++)
                    result.Add(array[i].IsNull ? def : array[i].Text);
            }
            else if (node is JSONValue)
            {
                foreach (string part in node.Value.Split(StrSeparators))
                    result.Add(part.Trim());
            }

            while (result.Count < n)
                result.Add(def);
            return result.ToArray();
        }

        /// <summary>
        /// The member as a list of whole numbers: each item of an array, or the parts of a string
        /// separated by commas, semicolons, colons or spaces ("3,5", "3:5" and "3 5" all give 3
        /// and 5). Items that are not numbers give def, and the list is padded with def up to n
        /// items.
        /// </summary>
        public int[] GetIntArray(string key, int def, int n)
        {
            List<int> result = new List<int>();
            JSONNode node = GetNode(key);
            JSONArray array = node as JSONArray;
            if (array != null)
            {
                for (int i = 0; i < array.Count; i++)
                    result.Add(ToInt(array[i].Value, def));
            }
            else if (node is JSONValue)
            {
                string[] parts = node.Value.Split(NumberSeparators, StringSplitOptions.RemoveEmptyEntries);
                foreach (string part in parts)
                    result.Add(ToInt(part, def));
            }

            while (result.Count < n)
                result.Add(def);
            return result.ToArray();
        }

        /// <summary>
        /// The member as a vector, written as an object {"x":1,"y":2,"z":3}, an array [1,2,3] or a
        /// string "1,2,3". Components that are missing or not numbers keep those of def, so
        /// [1,2] gives (1, 2, def.z).
        /// </summary>
        public Vector3 GetVector(string key, Vector3 def)
        {
            JSONNode node = GetNode(key);
            if (node == null)
                return def;

            JSONArray array = node as JSONArray;
            if (array == null && !(node is JSONValue))
            {
                return new Vector3(
                    node.GetFloat("x", def.x),
                    node.GetFloat("y", def.y),
                    node.GetFloat("z", def.z));
            }

            List<string> parts = new List<string>();
            if (array != null)
            {
                for (int i = 0; i < array.Count; i++)
                    parts.Add(array[i].Value);
            }
            else
            {
                parts.AddRange(node.Value.Split(NumberSeparators, StringSplitOptions.RemoveEmptyEntries));
            }

            return new Vector3(
                ToFloat(parts, 0, def.x),
                ToFloat(parts, 1, def.y),
                ToFloat(parts, 2, def.z));
        }

        private bool TryGetLong(string key, out long value)
        {
            JSONNode node = GetNode(key);
            if (node != null && node.TryGetLong(out value))
                return true;
            value = 0;
            return false;
        }

        private static int ToInt(string text, int def)
        {
            int value;
            return TextValue.TryParseInt(text, out value) ? value : def;
        }

        private static float ToFloat(List<string> parts, int index, float def)
        {
            double value;
            if (index < parts.Count && TextValue.TryParseDouble(parts[index], out value))
                return (float)value;
            return def;
        }

        #endregion

        #region Scalar reading

        /// <summary>
        /// What GetKey gives for this node: a scalar's Value, an object's or array's JSON text.
        /// </summary>
        internal virtual string Text
        {
            get { return ToString(); }
        }

        internal virtual bool TryGetLong(out long value)
        {
            value = 0;
            return false;
        }

        internal virtual bool TryGetDouble(out double value)
        {
            value = 0;
            return false;
        }

        internal virtual bool TryGetBool(out bool value)
        {
            value = false;
            return false;
        }

        #endregion

        #region Writing

        /// <summary>
        /// The node as compact JSON text, members in the order they were added; a string value
        /// gives its quoted form ("\"null\"" for the string null).
        /// </summary>
        public override string ToString()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, WriteOptions))
                {
                    Write(writer);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        internal virtual void Write(Utf8JsonWriter writer)
        {
            writer.WriteStartObject();
            if (_children != null)
            {
                foreach (KeyValuePair<string, JSONNode> child in _children)
                {
                    writer.WritePropertyName(child.Key);
                    child.Value.Write(writer);
                }
            }
            writer.WriteEndObject();
        }

        #endregion
    }

    /// <summary>
    /// A JSON object node, built by the level editor with <c>new JSONClass()</c> and Add.
    /// </summary>
    public class JSONClass : JSONNode
    {
    }

    /// <summary>
    /// A JSON array. Reading an index it does not have gives an empty node, on which every getter returns its
    /// default, as a missing member does: a level without targets reads as target type 0, count 0.
    /// </summary>
    public class JSONArray : JSONNode
    {
        private readonly List<JSONNode> _items = new List<JSONNode>();

        public int Count
        {
            get { return _items.Count; }
        }

        public JSONNode this[int index]
        {
            get { return index >= 0 && index < _items.Count ? _items[index] : new JSONNode(); }
        }

        /// <summary>
        /// Appends an item; a null item is stored as JSON null.
        /// </summary>
        public void Add(JSONNode item)
        {
            _items.Add(item ?? JSONValue.Null());
        }

        /// <summary>
        /// Arrays have no keyed members.
        /// </summary>
        public override void Add(string key, JSONNode value)
        {
            throw new InvalidOperationException("A JSON array has no member \"" + key + "\" to set.");
        }

        /// <summary>
        /// Replaces every scalar item whose Value is oldValue with the string newValue, as when
        /// a level id is renamed in the list of levels.
        /// </summary>
        public void Replace(string oldValue, string newValue)
        {
            for (int i = 0; i < _items.Count; i++)
            {
                if (_items[i] is JSONValue && !_items[i].IsNull && _items[i].Value == oldValue)
                    _items[i] = newValue;
            }
        }

        internal override void Write(Utf8JsonWriter writer)
        {
            writer.WriteStartArray();
            for (int i = 0; i < _items.Count; i++)
                _items[i].Write(writer);
            writer.WriteEndArray();
        }
    }

    /// <summary>
    /// A scalar: a string, a number (kept as written), true/false or null.
    /// </summary>
    internal sealed class JSONValue : JSONNode
    {
        private enum Kind
        {
            Null,
            String,
            Number,
            Bool
        }

        private readonly Kind _kind;
        private readonly string _text;

        private JSONValue(Kind kind, string text)
        {
            _kind = kind;
            _text = text;
        }

        public static JSONValue Null()
        {
            return new JSONValue(Kind.Null, null);
        }

        public static JSONValue FromString(string value)
        {
            return new JSONValue(Kind.String, value);
        }

        /// <summary>
        /// A number from its JSON text, such as "25" or "1.5e3".
        /// </summary>
        public static JSONValue FromNumber(string text)
        {
            return new JSONValue(Kind.Number, text);
        }

        public static JSONValue FromBool(bool value)
        {
            return new JSONValue(Kind.Bool, value ? "true" : "false");
        }

        public override string Value
        {
            get { return _text ?? string.Empty; }
        }

        internal override bool IsNull
        {
            get { return _kind == Kind.Null; }
        }

        internal override string Text
        {
            get { return Value; }
        }

        /// <summary>
        /// Scalars have no keyed members.
        /// </summary>
        public override void Add(string key, JSONNode value)
        {
            throw new InvalidOperationException("A JSON " + _kind.ToString().ToLowerInvariant()
                                                + " value has no member \"" + key + "\" to set.");
        }

        internal override bool TryGetLong(out long value)
        {
            if (_kind == Kind.Bool)
            {
                value = _text == "true" ? 1 : 0;
                return true;
            }
            return TextValue.TryParseLong(_text, out value);
        }

        internal override bool TryGetDouble(out double value)
        {
            if (_kind == Kind.Bool)
            {
                value = _text == "true" ? 1 : 0;
                return true;
            }
            return TextValue.TryParseDouble(_text, out value);
        }

        internal override bool TryGetBool(out bool value)
        {
            return TextValue.TryParseBool(_text, out value);
        }

        internal override void Write(Utf8JsonWriter writer)
        {
            switch (_kind)
            {
                case Kind.String:
                    writer.WriteStringValue(_text);
                    break;
                case Kind.Number:
                    writer.WriteRawValue(_text);
                    break;
                case Kind.Bool:
                    writer.WriteBooleanValue(_text == "true");
                    break;
                default:
                    writer.WriteNullValue();
                    break;
            }
        }
    }
}
