// Stand-in for Unity's serialization, JsonUtility and Resources (headless): one serializer on Newtonsoft's JToken.
//
// Asset files: one asset per .json file under EngineLoop.ResourcesRoot; its Resources path is the file's path
// relative to the root without ".json" ("Terrains/Grass"). A file is one of:
// - an Object asset (ScriptableObject, or e.g. Material): {"type": "<full type name>", "name": optional (default the
//   file name), "fields": {...}}; a ScriptableObject gets Awake and OnEnable after its fields are read.
// - a prefab (no "type"): a GameObject tree {"name": optional, "active": true, "id": optional local id,
//   "transform": {"localPosition": {"x":0,"y":0,"z":0}, "localRotation": {"x":0,"y":0,"z":0,"w":1}, "localScale": {...}},
//   "components": [{"type": "<full type name>", "id": optional, "enabled": true, "fields": {...}}], "children": [...]}.
//   Every key but "components"' "type" may be left out. A prefab is a template: no messages until instantiated.
// Field values (JsonUtility follows the same rules): public and [SerializeField] fields of the class and its bases
// (engine types of this assembly: all instance fields; an auto-property's backing field is named as the property);
// numbers, bools, strings; enums as number or name; structs and [Serializable] classes as objects of their fields;
// arrays and List<T> as arrays. Missing fields keep the constructor's defaults (a type without a parameterless
// constructor has none: write its fields, e.g. "_enabled": true); null or missing arrays, lists, strings and
// [Serializable] classes become empty. A UnityEngine.Object field holds null, a Resources path, or inside one prefab
// the integer "id" of one of its GameObjects or components; a GameObject (or prefab path) where a component is
// expected gives its component of the field's type. Missing art (Sprite, Material, AudioClip, AudioMixer,
// AudioMixerGroup, AudioMixerSnapshot) named by a path with no file is a blank asset of that name.
// [SerializeReference] values: null, {"$type": "<full type name>", "$id": 1, ...fields}, or {"$ref": 1} for the same
// object again anywhere in the same asset or component. Example: Resources/Terrains/Grass.json, Resources/Views/Hero.json:
//   {"type": "SOLNEVO.HexTerrain", "fields": {"_priority": 1, "_tiles": ["Terrains/GrassTile0"]}}
//   {"name": "Hero", "components": [{"type": "UnityEngine.SpriteRenderer", "id": 1, "fields": {"sprite": "Art/Hero"}},
//     {"type": "SOLNEVO.HexHeroView", "fields": {"_renderer": 1}}], "children": [{"name": "Shadow", "active": false}]}
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Serialization;

namespace UnityEngine
{
    internal sealed class Serializer
    {
        private sealed class Field
        {
            public FieldInfo Info;
            public string Name;
            public string[] Former;
            public bool Ref;
        }

        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        internal static readonly Assembly Engine = typeof(Object).Assembly;
        private static readonly HashSet<Type> Core = new() { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(GameObject), typeof(Transform) };
        private static readonly ConcurrentDictionary<Type, Field[]> _fields = new();
        private static readonly ConcurrentDictionary<string, Type> _types = new();
        private static bool _scanned;

        /// <summary>
        /// An Object field is written as its asset path, or else as its instance id as a bare
        /// number, unlike Unity's JsonUtility, which writes {"instanceID": n}.
        /// </summary>
        internal Func<Object, JToken> WriteObject = o => (o._assetPath ?? (o as Component)?._go._assetPath) is string path ? new JValue(path) : new JValue(o.GetInstanceID());
        internal Func<JToken, Type, Object> ReadObject = (v, t) => v.Type == JTokenType.String ? Resources.LoadRef((string)v, t) : Adapt(GameObject.FindByInstanceId((int)v), t);
        private readonly Dictionary<object, long> _ids = new(ReferenceEqualityComparer.Instance);
        private readonly Dictionary<long, object> _refs = new();
        private Dictionary<long, JObject> _defs;
        private JToken _root;

        internal static JToken Parse(string json)
        {
            using var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
            return JToken.Load(reader);
        }

        // In-memory copy (Instantiate): references to objects in map go to their copies, others stay.
        internal static void Copy(Object from, Object to, Dictionary<Object, Object> map)
        {
            var seen = new Dictionary<int, Object>();
            var s = new Serializer
            {
                WriteObject = o => { seen[o.GetInstanceID()] = o; return o.GetInstanceID(); },
                ReadObject = (v, t) => { var o = seen[(int)v]; return Adapt(map != null && map.TryGetValue(o, out var c) ? c : o, t); }
            };
            s.Read(s.Write(from), to);
        }

        internal static Object Adapt(Object o, Type t)
        {
            if (o == null) return null;
            if (t.IsInstanceOfType(o)) return o;
            if (o is GameObject g && typeof(Component).IsAssignableFrom(t)) return g.GetComponent(t);
            return o is Component c && t == typeof(GameObject) ? c._go : null;
        }

        internal static object New(Type t) =>
            t.IsValueType || t.GetConstructor(Members, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        internal static Type ResolveType(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (_types.TryGetValue(name, out var t)) return t;
            t = FindType(name);
            if (t == null && !_scanned)
            {
                _scanned = true;
                foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                {
                    try { Assembly.Load(AssemblyName.GetAssemblyName(file)); } catch { }
                }
                t = FindType(name);
            }
            if (t != null) _types[name] = t;
            return t;
        }

        private static Type FindType(string name) =>
            Type.GetType(name, false) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name, false)).FirstOrDefault(x => x != null);

        private static Type Element(Type t) =>
            t.IsArray ? (t.GetArrayRank() == 1 ? t.GetElementType() : null)
            : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        private static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return t != typeof(IntPtr) && t != typeof(UIntPtr);
            if (Element(t) is Type e) return Element(e) == null && Serializable(e);
            return !t.IsAbstract && !t.IsInterface && !t.ContainsGenericParameters && !t.IsPointer && !typeof(Delegate).IsAssignableFrom(t)
                && (t.Assembly == Engine || (t.Attributes & TypeAttributes.Serializable) != 0 && t.Assembly != typeof(object).Assembly && !(t.Namespace ?? "").StartsWith("System"));
        }

        private static Field[] Fields(Type type) => _fields.GetOrAdd(type, static type =>
        {
            var chain = new List<Type>();
            for (Type b = type; b != null && b.Assembly != typeof(object).Assembly && !Core.Contains(b); b = b.BaseType) chain.Insert(0, b);
            var list = new List<Field>();
            foreach (Type b in chain)
                foreach (var f in b.GetFields(Members | BindingFlags.DeclaredOnly))
                {
                    bool isRef = f.IsDefined(typeof(SerializeReference), false);
                    if (f.IsInitOnly || f.IsNotSerialized || !(isRef || f.IsPublic || b.Assembly == Engine || f.IsDefined(typeof(SerializeField), false))) continue;
                    if (!isRef && !Serializable(f.FieldType)) continue;
                    // A backing field is keyed by its property's name here, unlike Unity, which
                    // keys it as <Name>k__BackingField.
                    list.Add(new Field
                    {
                        Info = f,
                        Name = f.Name[0] == '<' ? f.Name.Substring(1, f.Name.IndexOf('>') - 1) : f.Name,
                        Ref = isRef,
                        Former = f.GetCustomAttributes<FormerlySerializedAsAttribute>().Select(a => a.oldName).ToArray()
                    });
                }
            return list.ToArray();
        });

        // Unity never leaves serialized strings, arrays, lists and plain classes null.
        internal static void FillAll(object o, int depth)
        {
            foreach (var f in Fields(o.GetType()))
                if (!f.Ref) f.Info.SetValue(o, Fill(f.Info.FieldType, f.Info.GetValue(o), depth));
        }

        private static object Fill(Type t, object cur, int depth)
        {
            if (t == typeof(string)) return cur ?? "";
            if (Element(t) is Type e) return cur ?? (t.IsArray ? Array.CreateInstance(e, 0) : Activator.CreateInstance(t));
            if (t.IsPrimitive || t.IsEnum || typeof(Object).IsAssignableFrom(t) || depth > 7) return cur;
            cur ??= New(t);
            FillAll(cur, depth + 1);
            return cur;
        }

        internal JObject Write(object o) => WriteFields(o, new JObject(), 0);

        private JObject WriteFields(object o, JObject j, int depth)
        {
            (o as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            foreach (var f in Fields(o.GetType())) j[f.Name] = WriteValue(f.Info.GetValue(o), f.Info.FieldType, f.Ref, depth);
            return j;
        }

        private JToken WriteValue(object v, Type t, bool isRef, int depth)
        {
            if (Element(t) is Type e)
            {
                var a = new JArray();
                if (v != null) foreach (var x in (IEnumerable)v) a.Add(WriteValue(x, e, isRef, depth));
                return a;
            }
            if (isRef)
            {
                if (v == null) return JValue.CreateNull();
                if (_ids.TryGetValue(v, out long id)) return new JObject { ["$ref"] = id };
                _ids[v] = id = _ids.Count + 1;
                Type rt = v.GetType();
                return WriteFields(v, new JObject { ["$type"] = rt.IsGenericType ? rt.AssemblyQualifiedName : rt.FullName, ["$id"] = id }, depth + 1);
            }
            if (v is Object uo) return uo ? WriteObject(uo) : JValue.CreateNull();
            if (v == null) return t == typeof(string) ? new JValue("") : JValue.CreateNull();
            if (t.IsEnum) return new JValue(Convert.ChangeType(v, Enum.GetUnderlyingType(t)));
            if (t.IsPrimitive || t == typeof(string)) return new JValue(v);
            return depth > 10 ? JValue.CreateNull() : WriteFields(v, new JObject(), depth + 1);
        }

        internal void Read(JToken j, object target)
        {
            _root = j;
            ReadFields(j as JObject, target, 0);
        }

        internal object ReadValue(JToken v, Type t, object cur) => ReadValue(v, t, false, cur, 0);

        private void ReadFields(JObject j, object o, int depth)
        {
            foreach (var f in Fields(o.GetType()))
            {
                JToken v = j?[f.Name];
                for (int i = 0; v == null && i < f.Former.Length; i++) v = j?[f.Former[i]];
                object cur = f.Info.GetValue(o);
                if (v != null) f.Info.SetValue(o, ReadValue(v, f.Info.FieldType, f.Ref, cur, depth));
                else if (!f.Ref) f.Info.SetValue(o, Fill(f.Info.FieldType, cur, depth));
            }
            (o as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        private object ReadValue(JToken v, Type t, bool isRef, object cur, int depth)
        {
            if (Element(t) is Type e)
            {
                if (v is not JArray items) return Fill(t, null, depth);
                if (t.IsArray)
                {
                    var a = Array.CreateInstance(e, items.Count);
                    for (int i = 0; i < items.Count; i++) a.SetValue(ReadValue(items[i], e, isRef, null, depth), i);
                    return a;
                }
                var list = (IList)Activator.CreateInstance(t);
                foreach (var x in items) list.Add(ReadValue(x, e, isRef, null, depth));
                return list;
            }
            if (isRef) return v is JObject r ? ReadRef(r, depth) : null;
            if (typeof(Object).IsAssignableFrom(t)) return v.Type == JTokenType.Null ? null : ReadObject(v, t);
            if (t.IsEnum && v.Type != JTokenType.Null)
                return v.Type == JTokenType.String ? Enum.Parse(t, (string)v, true) : Enum.ToObject(t, v.ToObject(Enum.GetUnderlyingType(t)));
            if (t.IsPrimitive || t.IsEnum || t == typeof(string))
                return v.Type != JTokenType.Null ? v.ToObject(t) : t == typeof(string) ? "" : Activator.CreateInstance(t);
            if (v is not JObject jo) return Fill(t, t.IsValueType ? cur : null, depth);
            object o = cur ?? New(t);
            ReadFields(jo, o, depth + 1);
            return o;
        }

        private object ReadRef(JObject r, int depth)
        {
            if (r["$ref"] is JToken rid) return Resolve((long)rid, depth);
            if (r["$id"] is JToken id && _refs.TryGetValue((long)id, out var done)) return done;
            return Build(r, depth);
        }

        private object Build(JObject r, int depth)
        {
            Type t = ResolveType((string)r["$type"]);
            if (t == null)
            {
                Debug.LogWarning($"Serializer: unknown [SerializeReference] type '{r["$type"]}'");
                return null;
            }
            object o = New(t);
            if (r["$id"] is JToken id) _refs[(long)id] = o;
            ReadFields(r, o, depth + 1);
            return o;
        }

        // A $ref met before its definition: find the definition anywhere in the same root.
        private object Resolve(long id, int depth)
        {
            if (_refs.TryGetValue(id, out var o)) return o;
            if (_defs == null)
            {
                _defs = new Dictionary<long, JObject>();
                if (_root is JContainer c)
                    foreach (var x in c.DescendantsAndSelf().OfType<JObject>())
                        if (x["$id"] != null && x["$type"] != null) _defs[(long)x["$id"]] = x;
            }
            return _defs.TryGetValue(id, out var d) ? Build(d, depth) : null;
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj) => obj == null ? "" : new Serializer().Write(obj).ToString(Formatting.None);

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            // A MonoBehaviour or ScriptableObject type is simply constructed here, while Unity's
            // FromJson rejects such types and requires FromJsonOverwrite.
            object o = Serializer.New(typeof(T));
            new Serializer().Read(Serializer.Parse(json), o);
            return (T)o;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite) => new Serializer().Read(Serializer.Parse(json), objectToOverwrite);
    }

    public static class Resources
    {
        private static readonly string[] Blank = { "Sprite", "Material", "AudioClip", "AudioMixer", "AudioMixerGroup", "AudioMixerSnapshot" };
        private static readonly Dictionary<string, Object> _cache = new();
        private static readonly Dictionary<string, Type> _kinds = new();

        public static Object Load(string path) => Get(Norm(path));

        public static T Load<T>(string path) where T : Object => Serializer.Adapt(Get(Norm(path)), typeof(T)) as T;

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string root = Path.GetFullPath(EngineLoop.ResourcesRoot), dir = Path.Combine(root, Norm(path));
            // A path naming one asset file rather than a folder gives an empty array here, unlike
            // Unity, which returns that file's assets.
            if (!Directory.Exists(dir)) return Array.Empty<T>();
            var result = new List<T>();
            foreach (var file in Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                string rel = Norm(Path.ChangeExtension(Path.GetRelativePath(root, file), null));
                Type kind = Kind(rel);
                if (kind == null || !(typeof(T).IsAssignableFrom(kind) || kind == typeof(GameObject) && typeof(Component).IsAssignableFrom(typeof(T)))) continue;
                if (Serializer.Adapt(Get(rel), typeof(T)) is T o) result.Add(o);
            }
            return result.ToArray();
        }

        internal static void Clear()
        {
            _cache.Clear();
            _kinds.Clear();
        }

        private static string Norm(string path) => path.Replace('\\', '/').Trim('/');

        private static string FileOf(string path) => Path.Combine(EngineLoop.ResourcesRoot, path + ".json");

        private static Type Kind(string path)
        {
            if (_cache.TryGetValue(path, out var o)) return o.GetType();
            if (!_kinds.TryGetValue(path, out var t))
            {
                var type = Serializer.Parse(File.ReadAllText(FileOf(path)))["type"];
                _kinds[path] = t = type == null ? typeof(GameObject) : Serializer.ResolveType((string)type);
            }
            return t;
        }

        // A reference from data: missing art is made blank, once per path.
        internal static Object LoadRef(string path, Type type)
        {
            path = Norm(path);
            var o = Serializer.Adapt(Get(path), type);
            if (o != null) return o;
            if (type.Assembly == Serializer.Engine && Array.IndexOf(Blank, type.Name) >= 0 && !_cache.ContainsKey(path))
            {
                o = (Object)Activator.CreateInstance(type, true);
                o.name = Path.GetFileName(path);
                o._assetPath = path;
                return _cache[path] = o;
            }
            Debug.LogWarning($"Resources: no {type.Name} at '{path}'");
            return null;
        }

        private static Object Get(string path)
        {
            if (_cache.TryGetValue(path, out var cached)) return cached;
            string file = FileOf(path);
            if (!File.Exists(file)) return null;
            var j = (JObject)Serializer.Parse(File.ReadAllText(file));
            string name = (string)j["name"] ?? Path.GetFileName(path);
            if (j["type"] == null) return LoadPrefab(j, path, name);
            Type t = Serializer.ResolveType((string)j["type"]);
            if (t == null)
            {
                Debug.LogError($"Resources: unknown type '{j["type"]}' in '{path}'");
                return null;
            }
            var o = (Object)Activator.CreateInstance(t, true);
            o.name = name;
            o._assetPath = path;
            _cache[path] = o;
            new Serializer().Read(j["fields"] ?? new JObject(), o);
            if (o is ScriptableObject so) so.Created();
            return o;
        }

        private static GameObject LoadPrefab(JObject j, string path, string name)
        {
            var ids = new Dictionary<long, Object>();
            var fields = new List<(Component, JToken)>();
            var root = Build(j, null, ids, fields, name);
            root._assetPath = path;
            _cache[path] = root;
            foreach (var (c, f) in fields)
            {
                var s = new Serializer
                {
                    ReadObject = (v, t) => Serializer.Adapt(v.Type == JTokenType.String ? LoadRef((string)v, t) : ids.GetValueOrDefault((long)v), t)
                };
                s.Read(f, c);
            }
            return root;
        }

        private static GameObject Build(JObject j, Transform parent, Dictionary<long, Object> ids, List<(Component, JToken)> fields, string name)
        {
            var go = new GameObject((string)j["name"] ?? name, false) { _activeSelf = (bool?)j["active"] ?? true };
            if (j["id"] != null) ids[(long)j["id"]] = go;
            Transform t = go.transform;
            if (parent != null) t.SetParent(parent, false);
            if (j["transform"] is JObject tr)
            {
                var s = new Serializer();
                if (tr["localPosition"] is JToken p) t.localPosition = (Vector3)s.ReadValue(p, typeof(Vector3), t.localPosition);
                if (tr["localRotation"] is JToken r) t.localRotation = (Quaternion)s.ReadValue(r, typeof(Quaternion), t.localRotation);
                if (tr["localScale"] is JToken sc) t.localScale = (Vector3)s.ReadValue(sc, typeof(Vector3), t.localScale);
            }
            foreach (JObject c in j["components"] ?? new JArray())
            {
                Type type = Serializer.ResolveType((string)c["type"]);
                if (type == null)
                {
                    Debug.LogError($"Resources: unknown component type '{c["type"]}' in prefab '{name}'");
                    continue;
                }
                Component comp = type == typeof(Transform) ? t : go.AttachNew(type);
                if (c["id"] != null) ids[(long)c["id"]] = comp;
                if (comp is Behaviour b) b._enabled = (bool?)c["enabled"] ?? true;
                if (comp != t) fields.Add((comp, c["fields"] ?? new JObject()));
            }
            foreach (var comp in go._components.ToArray())
                foreach (RequireComponent req in comp.GetType().GetCustomAttributes(typeof(RequireComponent), true))
                    foreach (Type rt in req.Types)
                        if (go.GetComponent(rt) == null) fields.Add((go.AttachNew(rt), new JObject()));
            foreach (JObject child in j["children"] ?? new JArray()) Build(child, t, ids, fields, "GameObject");
            return go;
        }
    }
}
