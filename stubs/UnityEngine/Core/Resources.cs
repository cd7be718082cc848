// Stand-in for Unity's Resources (Unity can't be had here): host-registered assets, then JSON data files in Resources/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> _registered = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();

        /// <summary>
        /// Only this one folder under the program's base directory is searched, while Unity loads
        /// from every Resources folder in the project.
        /// </summary>
        private static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

        // Host API: makes an asset loadable by name (CreatePrefab registers prefabs).
        public static void Register(string name, Object asset)
        {
            asset.name = Path.GetFileName(name);
            _registered[name] = asset;
        }

        // On Engine.Reset (a restart): the assets read from data files are read anew, in place, so whoever holds
        // one (a prefab, a settings singleton) sees it as a fresh run would.
        internal static void ReloadAssets()
        {
            var old = _loaded.Where(p => p.Value is ScriptableObject).ToArray();
            foreach (var pair in old) _loaded.Remove(pair.Key);
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            foreach (var pair in old) map[Load(pair.Key, typeof(Object))] = pair.Value;
            foreach (var pair in map)
            {
                for (Type t = pair.Key.GetType(); t != typeof(ScriptableObject); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        object v = f.GetValue(pair.Key);
                        if (Engine.IsSerialized(f)) v = Engine.CopyValue(v, map, 0);
                        if (v != Engine.Skip) f.SetValue(pair.Value, v);
                    }
                _loaded[_loaded.First(p => p.Value == pair.Key).Key] = pair.Value;
            }
        }

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type type)
        {
            if (_registered.TryGetValue(path, out Object asset) || _loaded.TryGetValue(path, out asset)) return Match(asset, type);
            string json = Path.Combine(Folder, path + ".json"), txt = Path.Combine(Folder, path + ".txt");
            // A .json file becomes a new asset whose fields come from its properties, while Unity
            // imports a .json file under Resources as a TextAsset holding its text; a .txt file
            // gives a TextAsset, as in Unity.
            if (File.Exists(json)) asset = FromFile(json, path, type);
            else if (File.Exists(txt) && type.IsAssignableFrom(typeof(TextAsset))) asset = new TextAsset(File.ReadAllText(txt));
            if (asset == null) return null;
            asset.name = Path.GetFileName(path);
            _loaded[path] = asset;
            return Match(asset, type);
        }

        private static Object Match(Object asset, Type type)
        {
            if (type.IsInstanceOfType(asset)) return asset;
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }

        private static Object FromFile(string file, string path, Type type)
        {
            using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file));
            JsonElement root = doc.RootElement;
            if (root.TryGetProperty("$type", out JsonElement typeName)) type = FindType(typeName.GetString());
            if (type == null || type.IsAbstract || !typeof(Object).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject))
                throw new InvalidDataException($"Resources/{path}.json: no concrete asset type to create");
            var asset = (Object)Engine.New(type);
            asset.name = Path.GetFileName(path);
            _loaded[path] = asset;
            Fill(asset, root);
            Engine.FillDefaults(asset);
            if (asset is ScriptableObject)
            {
                Engine.SendMessage(asset, "Awake");
                Engine.SendMessage(asset, "OnEnable");
            }
            return asset;
        }

        private static Type FindType(string name)
            => AppDomain.CurrentDomain.GetAssemblies().SelectMany(a =>
            {
                try { return a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
            }).Where(t => typeof(Object).IsAssignableFrom(t)).OrderBy(t => t.FullName == name ? 0 : 1).FirstOrDefault(t => t.FullName == name || t.Name == name);

        private static void Fill(object target, JsonElement obj)
        {
            foreach (JsonProperty p in obj.EnumerateObject())
            {
                if (p.Name == "$type") continue;
                FieldInfo f = Inspector.FindField(target.GetType(), p.Name)
                    ?? throw new InvalidDataException($"{target.GetType().Name} has no field '{p.Name}'");
                f.SetValue(target, Value(p.Value, f.FieldType));
            }
        }

        private static object Value(JsonElement e, Type t)
        {
            if (e.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return e.GetString();
            if (t.IsEnum) return e.ValueKind == JsonValueKind.String ? Enum.Parse(t, e.GetString(), true) : Enum.ToObject(t, e.GetInt64());
            if (t == typeof(bool)) return e.GetBoolean();
            if (t.IsPrimitive || t == typeof(decimal)) return Convert.ChangeType(e.GetDouble(), t);
            if (typeof(Object).IsAssignableFrom(t)) return Asset(e.GetString(), t);
            if (t.IsArray)
            {
                var items = e.EnumerateArray().Select(x => Value(x, t.GetElementType())).ToArray();
                Array a = Array.CreateInstance(t.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++) a.SetValue(items[i], i);
                return a;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (JsonElement x in e.EnumerateArray()) list.Add(Value(x, t.GetGenericArguments()[0]));
                return list;
            }
            object value = Engine.New(t);
            Fill(value, e);
            return value;
        }

        // An asset field names its asset; missing art becomes a blank placeholder of that name.
        private static Object Asset(string name, Type t)
        {
            Object asset = Load(name, t);
            // Components, GameObjects, ScriptableObjects, abstract types and types without a
            // public parameterless constructor still come back null, the way Unity reads a
            // reference to a missing asset; only the other types get a placeholder.
            if (asset != null || typeof(Component).IsAssignableFrom(t) || t == typeof(GameObject) || typeof(ScriptableObject).IsAssignableFrom(t)
                || t.IsAbstract || t.GetConstructor(Type.EmptyTypes) == null)
                return asset;
            asset = (Object)Activator.CreateInstance(t);
            asset.name = name;
            _loaded[name] = asset;
            return asset;
        }
    }

    // Host API standing in for Unity's Inspector: sets or reads a field by name (any access level, base classes too).
    public static class Inspector
    {
        public static T Set<T>(this T target, string field, object value)
        {
            Type type = target.GetType();
            FieldInfo f = FindField(type, field);
            if (f != null) f.SetValue(target, Convert(value, f.FieldType));
            else
            {
                PropertyInfo p = FindProperty(type, field) ?? throw new MissingFieldException(type.Name, field);
                p.SetValue(target, Convert(value, p.PropertyType));
            }
            return target;
        }

        public static object Get(this object target, string field)
        {
            Type type = target.GetType();
            FieldInfo f = FindField(type, field);
            if (f != null) return f.GetValue(target);
            return (FindProperty(type, field) ?? throw new MissingFieldException(type.Name, field)).GetValue(target);
        }

        private const BindingFlags Flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal static FieldInfo FindField(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, Flags);
                if (f != null) return f;
            }
            return null;
        }

        private static PropertyInfo FindProperty(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                PropertyInfo p = t.GetProperty(name, Flags);
                if (p != null) return p;
            }
            return null;
        }

        private static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            if (type.IsEnum) return value is string s ? Enum.Parse(type, s) : Enum.ToObject(type, value);
            if (value is IConvertible && (type.IsPrimitive || type == typeof(string))) return System.Convert.ChangeType(value, type);
            if (type.IsArray && value is IEnumerable items && !(value is string))
            {
                var list = items.Cast<object>().ToArray();
                Array a = Array.CreateInstance(type.GetElementType(), list.Length);
                for (int i = 0; i < list.Length; i++) a.SetValue(Convert(list[i], type.GetElementType()), i);
                return a;
            }
            return value;
        }
    }
}
