/*
 * Replacement for the studio framework's reflection helpers. A "member of type T" is a public
 * instance field whose declared type is T or derives from / implements T; members come back in
 * declaration order.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MideTra.Serializer
{
    public static class TypeUtils
    {
        public static List<MemberInfo> GetMembersByType(Type membertype, object obj)
        {
            return Members(membertype, obj.GetType());
        }

        public static List<MemberInfo> GetMembersByType<T>(object obj)
        {
            return Members(typeof(T), obj.GetType());
        }

        public static List<MemberInfo> GetMembersByType<T>(Type type)
        {
            return Members(typeof(T), type);
        }

        static List<MemberInfo> Members(Type membertype, Type type)
        {
            var result = new List<MemberInfo>();
            foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance)) {
                if (membertype.IsAssignableFrom(field.FieldType)) result.Add(field);
            }
            return result;
        }

        /// <summary>Values of the members of type T that are not null.</summary>
        public static List<T> GetMemberInstances<T>(object obj) where T : class
        {
            var result = new List<T>();
            foreach (var member in GetMembersByType<T>(obj)) {
                var value = GetValue(member, obj) as T;
                if (value != null) result.Add(value);
            }
            return result;
        }

        /// <summary>Fills every null member of type T with a new instance of its declared type.</summary>
        public static void MakeMemberInstances<T>(object obj)
        {
            foreach (var member in GetMembersByType<T>(obj)) {
                if (GetValue(member, obj) == null)
                    SetValue(member, obj, Activator.CreateInstance(GetMemberType(member)));
            }
        }

        public static void RemoveMemberInstances<T>(object obj)
        {
            foreach (var member in GetMembersByType<T>(obj)) SetValue(member, obj, null);
        }

        public static Type GetMemberType(MemberInfo member)
        {
            var field = member as FieldInfo;
            return field != null ? field.FieldType : ((PropertyInfo)member).PropertyType;
        }

        public static object GetValue(MemberInfo member, object obj)
        {
            var field = member as FieldInfo;
            return field != null ? field.GetValue(obj) : ((PropertyInfo)member).GetValue(obj);
        }

        public static void SetValue(MemberInfo member, object obj, object value)
        {
            var field = member as FieldInfo;
            if (field != null) field.SetValue(obj, value);
            else ((PropertyInfo)member).SetValue(obj, value);
        }
    }
}
