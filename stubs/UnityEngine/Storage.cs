// Stand-in for the game engine (Unity), written for this project: Application.persistentDataPath,
// PlayerPrefs (in memory), JsonUtility (on System.Text.Json), Resources (text assets beside the game
// assembly) and Debug (to the console).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class Application
    {
        public static string persistentDataPath => Host.persistentDataPath;
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Only ints, kept in memory for the life of the process, whereas Unity writes PlayerPrefs
        /// to disk and also stores floats and strings.
        /// </summary>
        static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue = 0) => ints.TryGetValue(key, out int v) ? v : defaultValue;
        public static void SetInt(string key, int value) { ints[key] = value; }
        public static void DeleteAll() { ints.Clear(); }
    }

    // Like the engine's: public fields only (no properties), Vector3 as {"x","y","z"}, enums as numbers;
    // malformed text throws ArgumentException.
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            Converters = { new Vector3Converter() },
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { fieldsOnly } },
        };

        /// <summary>
        /// Keeps only public fields, because IncludeFields brings in no private ones, so a private
        /// field marked [SerializeField] is left out here although Unity's JsonUtility writes it.
        /// </summary>
        static void fieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            for (int i = info.Properties.Count - 1; i >= 0; i--)
                if (!(info.Properties[i].AttributeProvider is FieldInfo f) || f.IsDefined(typeof(NonSerializedAttribute), false)) info.Properties.RemoveAt(i);
        }

        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);

        public static T FromJson<T>(string json)
        {
            try { return JsonSerializer.Deserialize<T>(json, options); }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        class Vector3Converter : JsonConverter<Vector3>
        {
            public override Vector3 Read(ref Utf8JsonReader reader, Type type, JsonSerializerOptions o)
            {
                if (reader.TokenType != JsonTokenType.StartObject) throw new JsonException("Vector3 expected");
                var v = Vector3.zero;
                while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
                {
                    string axis = reader.GetString();
                    reader.Read();
                    if (axis == "x") v.x = reader.GetSingle();
                    else if (axis == "y") v.y = reader.GetSingle();
                    else if (axis == "z") v.z = reader.GetSingle();
                    else reader.Skip();
                }
                return v;
            }

            public override void Write(Utf8JsonWriter writer, Vector3 v, JsonSerializerOptions o)
            {
                writer.WriteStartObject();
                writer.WriteNumber("x", v.x);
                writer.WriteNumber("y", v.y);
                writer.WriteNumber("z", v.z);
                writer.WriteEndObject();
            }
        }
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }

    public static class Resources
    {
        // Text assets are Resources/<path>.json beside the game assembly; anything else is not found.
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            if (!typeof(T).IsAssignableFrom(typeof(TextAsset)) || !File.Exists(file)) return null;
            return (T)(Object)new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
        }
    }

    public interface ILogger
    {
        bool logEnabled { get; set; }
    }

    public static class Debug
    {
        class Logger : ILogger { public bool logEnabled { get; set; } = true; }

        public static ILogger unityLogger { get; } = new Logger();

        public static void Log(object message) { write(message); }
        public static void LogError(object message) { write("Error: " + message); }

        static void write(object message)
        {
            if (unityLogger.logEnabled) Console.WriteLine(message);
        }
    }
}
