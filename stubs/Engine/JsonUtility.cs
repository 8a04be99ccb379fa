// Stand-in for the Unity engine: JsonUtility on System.Text.Json, with the engine's rule of serializing fields
// (public or [SerializeField]) and not properties.
using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions _options = Create(false);
        private static readonly JsonSerializerOptions _pretty = Create(true);

        private static JsonSerializerOptions Create(bool indented)
        {
            DefaultJsonTypeInfoResolver resolver = new DefaultJsonTypeInfoResolver();
            resolver.Modifiers.Add(FieldsOnly);
            return new JsonSerializerOptions
            {
                TypeInfoResolver = resolver,
                WriteIndented = indented,
                NumberHandling = JsonNumberHandling.AllowReadingFromString,
                ReadCommentHandling = JsonCommentHandling.Skip,
                AllowTrailingCommas = true
            };
        }

        private static void FieldsOnly(JsonTypeInfo info)
        {
            // Only object kinds get the field rule, so lists and dictionaries keep
            // System.Text.Json handling and a Dictionary field is written and read, whereas
            // Unity's serializer skips dictionaries.
            if (info.Kind != JsonTypeInfoKind.Object)
                return;
            info.Properties.Clear();
            foreach (FieldInfo f in SerializedFields.Of(info.Type, false))
            {
                if (typeof(Delegate).IsAssignableFrom(f.FieldType))
                    continue;
                FieldInfo field = f;
                JsonPropertyInfo p = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                p.Get = o => field.GetValue(o);
                p.Set = (o, v) => field.SetValue(o, v);
                info.Properties.Add(p);
            }
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
                return null;
            return JsonSerializer.Deserialize(json, type, _options);
        }

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
                return "";
            return JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? _pretty : _options);
        }
    }
}
