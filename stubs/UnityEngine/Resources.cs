// Stand-in for Unity's Resources, PlayerPrefs and JsonUtility.
// Resources reads files under Resources/ beside the running assembly: path.json holding
// {"type": "Full.Class.Name", ...fields} is an asset (a ScriptableObject named after its file; an
// asset with a field named type gives its class as "$type"); one
// holding {"name", "tag", "active", "components": [{"type", ...}], "children": [...]} is a prefab;
// any other file is a TextAsset. In an asset a field of an asset type holds that asset's Resources
// path; in a prefab a reference into the prefab holds the path from its root ("Window/Message");
// a Sprite, Texture or AudioClip field holds a name and gets a blank placeholder of that name.
// PlayerPrefs persist as a JSON file under Application.persistentDataPath.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        private static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        static Resources()
        {
            EngineHost.Cleared += loaded.Clear;
        }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type type)
        {
            Object asset = Load(path);
            return asset is GameObject go && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : asset;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string folder = Path.Combine(Root, path);
            if (!Directory.Exists(folder)) return new T[0];
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Load(Path.ChangeExtension(Path.GetRelativePath(Root, f), null).Replace('\\', '/')))
                .OfType<T>().ToArray();
        }

        private static Object Load(string path)
        {
            if (loaded.TryGetValue(path, out Object cached)) return cached;
            string file = Directory.Exists(Path.GetDirectoryName(Path.Combine(Root, path)))
                ? Directory.GetFiles(Path.GetDirectoryName(Path.Combine(Root, path)), Path.GetFileName(path) + ".*").OrderBy(f => f).FirstOrDefault()
                : null;
            if (file == null) return null;
            if (Path.GetExtension(file) != ".json") return loaded[path] = new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };

            var json = JObject.Parse(File.ReadAllText(file));
            if (json["components"] == null)
            {
                JToken typeName = json["$type"] ?? json["type"];
                typeName.Parent.Remove();
                var asset = (Object)Activator.CreateInstance(FindType((string)typeName), true);
                asset.name = Path.GetFileName(path);
                loaded[path] = asset;
                Populate(asset, json, null);
                return asset;
            }

            bool building = EngineHost.buildingAsset;
            EngineHost.buildingAsset = true;
            try
            {
                var fills = new List<(Component, JObject)>();
                GameObject root = Build(json, null, fills);
                loaded[path] = root;
                foreach (var (component, fields) in fills) Populate(component, fields, root);
                return root;
            }
            finally
            {
                EngineHost.buildingAsset = building;
            }
        }

        private static GameObject Build(JObject json, Transform parent, List<(Component, JObject)> fills)
        {
            JArray components = (JArray)json["components"] ?? new JArray();
            var go = new GameObject((string)json["name"] ?? "GameObject",
                components.Any(c => (string)c["type"] == typeof(RectTransform).FullName) ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.tag = (string)json["tag"] ?? go.tag;
            if (json["active"] != null && !(bool)json["active"]) go.SetActive(false);
            if (parent != null) go.transform.SetParent(parent, false);
            foreach (JObject c in components)
            {
                Type type = FindType((string)c["type"]);
                fills.Add((typeof(Transform).IsAssignableFrom(type) ? go.transform : go.GetComponent(type) is Component existing && !fills.Any(f => f.Item1 == existing) ? existing : go.AddComponent(type), c));
            }
            foreach (JObject child in (JArray)json["children"] ?? new JArray()) Build(child, go.transform, fills);
            return go;
        }

        private static Type FindType(string name) =>
            AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
            ?? throw new InvalidOperationException("Unknown type in Resources: " + name);

        /// <summary>Sets the object's serialized fields (or, on the stand-in's own types, properties) from json.</summary>
        private static void Populate(object target, JObject json, GameObject root)
        {
            foreach (JProperty property in json.Properties())
            {
                if (property.Name == "type" && target is Component) continue;
                if (property.Name == "enabled" && target is Behaviour b) { b.enabled = (bool)property.Value; continue; }
                FieldInfo field = null;
                for (Type t = target.GetType(); t != null && field == null; t = t.BaseType)
                    field = t.GetField(property.Name, EngineHost.AnyInstance | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    field.SetValue(target, Convert(property.Value, field.FieldType, root));
                    continue;
                }
                PropertyInfo setter = target.GetType().GetProperty(property.Name);
                if (setter == null || !setter.CanWrite) throw new InvalidOperationException($"{target.GetType().Name} has no field {property.Name}");
                setter.SetValue(target, Convert(property.Value, setter.PropertyType, root));
            }
        }

        private static object Convert(JToken value, Type type, GameObject root)
        {
            if (value.Type == JTokenType.Null) return null;
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                foreach (JToken item in value) list.Add(Convert(item, element, root));
                if (!type.IsArray) return list;
                var array = Array.CreateInstance(element, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            if (typeof(Object).IsAssignableFrom(type)) return Reference((string)value, type, root);
            if (value is JObject obj && !type.IsPrimitive && type.Namespace != "System")
            {
                object instance = Activator.CreateInstance(type, true);
                Populate(instance, obj, root);
                return instance;
            }
            return value.ToObject(type);
        }

        private static Object Reference(string path, Type type, GameObject root)
        {
            if (type == typeof(Sprite)) return new Sprite { name = path };
            if (type == typeof(AudioClip)) return AudioClip.Create(path, 1000, 1, 1000, false);
            if (typeof(Texture).IsAssignableFrom(type) && !typeof(RenderTexture).IsAssignableFrom(type))
            {
                Texture texture = type == typeof(Texture) ? new Texture() : new Texture2D(1, 1);
                texture.name = path;
                return texture;
            }
            if (root != null && (typeof(GameObject) == type || typeof(Component).IsAssignableFrom(type)))
            {
                Transform found = root.transform;
                foreach (string part in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
                    found = part == "." ? found : found?.Find(part);
                if (found != null) return type == typeof(GameObject) ? found.gameObject : found.GetComponent(type);
            }
            return Load(path, type);
        }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, JToken> values;
        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static PlayerPrefs()
        {
            EngineHost.Cleared += () => values = null;
        }

        private static Dictionary<string, JToken> Values =>
            values ??= File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(FilePath)) : new Dictionary<string, JToken>();

        private static void Set(string key, JToken value)
        {
            Values[key] = value;
            Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out JToken v) && v.Type == JTokenType.String ? (string)v : defaultValue;
    }

    /// <summary>Public and [SerializeField] fields only, as Unity's serializer; Newtonsoft.Json does the work.</summary>
    public static class JsonUtility
    {
        private class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                objectType.GetFields(EngineHost.AnyInstance).Where(f => !f.IsNotSerialized && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null)).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }
        }

        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { ContractResolver = new FieldsOnly() };

        public static string ToJson(object obj, bool prettyPrint = false) =>
            JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings);
    }
}
