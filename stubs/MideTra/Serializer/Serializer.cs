/*
 * Replacement for the studio framework's object serializer: typed objects to and from the
 * Hashtable / ArrayList / primitive trees that SION prints and parses.
 *
 * - An object becomes a Hashtable of its public instance fields (by field name); fields declared
 *   by engine classes (not by engine structs such as Vector3), [NonSerialized] fields, statics and
 *   constants are left out. Enums become their names, lists / arrays / sets become ArrayLists,
 *   dictionaries become Hashtables keyed by the key's text (enum name or number), strings / bools /
 *   numbers stay as they are. Engine objects (GameObject, Texture2D, ...) are not data: null.
 * - Type tag: Serialize(obj) and Serialize(obj, true) also write the key "$type" in each object's
 *   table, naming its type ("Game.AI.Actions.ActionPause"; the namespace is left out for types in
 *   a namespace added by AddImplicitNamespace(ns, true)). Serialize(obj, false) writes no tags.
 * - Deserialize(data, type) builds an object of the given type (a table's "$type" picks a subtype
 *   of it); Deserialize(data) with no type builds the tagged tables as their types and leaves
 *   untagged tables and lists as Hashtables and ArrayLists. A tag with no dot is looked for in each
 *   implicit namespace, then as a global type, so data files may write $type: "ActionPause"; a
 *   dotted tag is taken as a full type name first (nested types: "Outer+Inner").
 *   Keys with no matching field are ignored; fields missing from the table keep their defaults.
 * - RegisterFactory(type, f): f creates the instances of that type instead of its constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace MideTra.Serializer
{
    public class Serializer
    {
        public const string TYPE_KEY = "$type";

        static readonly CultureInfo INV = CultureInfo.InvariantCulture;

        readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();
        readonly List<KeyValuePair<string, bool>> _namespaces = new List<KeyValuePair<string, bool>>();
        readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();
        readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>Lets tags name types of this namespace without it; with shorten, tags are also
        /// written that way.</summary>
        public void AddImplicitNamespace(string ns, bool shorten)
        {
            _namespaces.Add(new KeyValuePair<string, bool>(ns, shorten));
        }

        public void RegisterFactory(Type type, Func<object> factory)
        {
            _factories[type] = factory;
        }

        public object Serialize(object obj)
        {
            return Serialize(obj, true);
        }

        public object Serialize(object obj, bool typed)
        {
            if (obj == null) return null;
            var type = obj.GetType();
            if (obj is string || obj is bool || obj is decimal) return obj;
            if (obj is char) return obj.ToString();
            if (type.IsPrimitive) return obj;
            if (obj is Enum) return obj.ToString();
            if (type.Namespace == "UnityEngine" && !type.IsValueType) return null;
            if (obj is IDictionary dict) {
                var table = new Hashtable();
                foreach (DictionaryEntry e in dict) table[KeyText(e.Key)] = Serialize(e.Value, typed);
                return table;
            }
            if (obj is IEnumerable items) {
                var list = new ArrayList();
                foreach (var item in items) list.Add(Serialize(item, typed));
                return list;
            }
            var result = new Hashtable();
            if (typed) result[TYPE_KEY] = TypeName(type);
            foreach (var field in Fields(type)) result[field.Name] = Serialize(field.GetValue(obj), typed);
            return result;
        }

        public object Deserialize(object data)
        {
            return Deserialize(data, null);
        }

        public T Deserialize<T>(object data)
        {
            object result = Deserialize(data, typeof(T));
            return result == null ? default(T) : (T)result;
        }

        /// <summary>A deep copy, made by serializing with type tags and deserializing.</summary>
        public T Clone<T>(T obj)
        {
            if (obj == null) return obj;
            return (T)Deserialize(Serialize(obj, true), obj.GetType());
        }

        public object Deserialize(object data, Type type)
        {
            if (data == null) return null;
            if (type == null || type == typeof(object)) return Untyped(data);

            var table = data as IDictionary;
            if (table != null) {
                var tagged = FindTagType(table);
                if (tagged != null && type.IsAssignableFrom(tagged)) type = tagged;
            }
            type = Nullable.GetUnderlyingType(type) ?? type;

            if (type == typeof(Hashtable) || type == typeof(ArrayList) || type == typeof(IDictionary)
                || type == typeof(IList) || type == typeof(IEnumerable)) return Untyped(data);
            if (type == typeof(string)) return Convert.ToString(data, INV);
            if (type.IsEnum) {
                var name = data as string;
                return name != null ? Enum.Parse(type, name, true) : Enum.ToObject(type, Convert.ToInt64(data, INV));
            }
            if (type.IsPrimitive || type == typeof(decimal)) return Convert.ChangeType(data, type, INV);
            if (!(data is IDictionary) && !(data is IList) && type.IsInstanceOfType(data)) return data;

            var source = data as IList;
            if (type.IsArray) {
                var elem = type.GetElementType();
                var array = Array.CreateInstance(elem, source.Count);
                for (int i = 0; i < source.Count; i++) array.SetValue(Deserialize(source[i], elem), i);
                return array;
            }
            if (source != null) {
                var elem = GenericArg(type, typeof(ICollection<>), 0) ?? typeof(object);
                object collection = Create(type);
                var list = collection as IList;
                var add = list == null ? type.GetMethod("Add", new[] { elem }) : null;
                foreach (var item in source) {
                    var value = Deserialize(item, elem);
                    if (list != null) list.Add(value); else add.Invoke(collection, new[] { value });
                }
                return collection;
            }
            if (table == null)
                throw new InvalidCastException("Can't deserialize " + data.GetType().Name + " as " + type.FullName);

            if (typeof(IDictionary).IsAssignableFrom(type)) {
                var dict = (IDictionary)Create(type);
                var ktype = GenericArg(type, typeof(IDictionary<,>), 0) ?? typeof(object);
                var vtype = GenericArg(type, typeof(IDictionary<,>), 1) ?? typeof(object);
                foreach (DictionaryEntry e in table) dict[Deserialize(e.Key, ktype)] = Deserialize(e.Value, vtype);
                return dict;
            }

            object obj = Create(type);
            var fields = Fields(type);
            foreach (DictionaryEntry e in table) {
                var key = e.Key as string;
                if (key == null || key == TYPE_KEY) continue;
                var field = FindField(fields, key);
                if (field != null) field.SetValue(obj, Deserialize(e.Value, field.FieldType));
            }
            return obj;
        }

        object Untyped(object data)
        {
            var table = data as IDictionary;
            if (table != null) {
                var tagged = FindTagType(table);
                if (tagged != null) return Deserialize(data, tagged);
                var result = new Hashtable();
                foreach (DictionaryEntry e in table) result[e.Key] = Untyped(e.Value);
                return result;
            }
            if (data is IList list) {
                var result = new ArrayList(list.Count);
                foreach (var item in list) result.Add(Untyped(item));
                return result;
            }
            return data;
        }

        object Create(Type type)
        {
            Func<object> factory;
            if (_factories.TryGetValue(type, out factory)) return factory();
            if (type.IsInterface || type.IsAbstract)
                throw new InvalidOperationException("Can't create " + type.FullName + ": its data names no concrete type");
            return Activator.CreateInstance(type, true);
        }

        static string KeyText(object key)
        {
            return Convert.ToString(key, INV);
        }

        static Type GenericArg(Type type, Type generic, int index)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == generic) return type.GetGenericArguments()[index];
            foreach (var itf in type.GetInterfaces())
                if (itf.IsGenericType && itf.GetGenericTypeDefinition() == generic) return itf.GetGenericArguments()[index];
            return null;
        }

        FieldInfo[] Fields(Type type)
        {
            FieldInfo[] result;
            if (_fields.TryGetValue(type, out result)) return result;
            var list = new List<FieldInfo>();
            foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance)) {
                if (field.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                var ns = field.DeclaringType.Namespace;
                if (ns == "UnityEngine" && !field.DeclaringType.IsValueType) continue;
                list.Add(field);
            }
            result = list.ToArray();
            _fields[type] = result;
            return result;
        }

        static FieldInfo FindField(FieldInfo[] fields, string name)
        {
            foreach (var f in fields) if (f.Name == name) return f;
            foreach (var f in fields) if (string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)) return f;
            return null;
        }

        Type FindTagType(IDictionary table)
        {
            var tag = table[TYPE_KEY] as string;
            return tag == null ? null : FindType(tag);
        }

        string TypeName(Type type)
        {
            string name = type.FullName;
            foreach (var ns in _namespaces)
                if (ns.Value && type.Namespace == ns.Key) return name.Substring(ns.Key.Length + 1);
            return name;
        }

        Type FindType(string name)
        {
            Type type;
            if (_types.TryGetValue(name, out type)) return type;
            // A bare name is looked for in the implicit namespaces first, a dotted one as given first.
            bool bare = name.IndexOf('.') < 0;
            if (!bare) type = FindLoadedType(name);
            for (int i = 0; type == null && i < _namespaces.Count; i++)
                type = FindLoadedType(_namespaces[i].Key + "." + name);
            if (type == null && bare) type = FindLoadedType(name);
            if (type != null) _types[name] = type;
            return type;
        }

        static Type FindLoadedType(string fullname)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies()) {
                var type = asm.GetType(fullname, false);
                if (type != null) return type;
            }
            return null;
        }
    }
}
