/*
 * Extension methods on Type, each returning the Type property of the same name, so callers can use
 * a method-call form such as type.IsClass() for these members.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace TinyIoC
{
    /// <summary>
    /// With no access modifier this top-level class is internal, so these extensions are visible
    /// only inside this assembly.
    /// </summary>
    static class ReverseTypeExtender
    {
        public static bool IsClass(this Type type)
        {
            return type.IsClass;
        }
        public static bool IsAbstract(this Type type)
        {
            return type.IsAbstract;
        }
        public static bool IsInterface(this Type type)
        {
            return type.IsInterface;
        }
        public static bool IsPrimitive(this Type type)
        {
            return type.IsPrimitive;
        }
        public static bool IsValueType(this Type type)
        {
            return type.IsValueType;
        }
        public static bool IsGenericType(this Type type)
        {
            return type.IsGenericType;
        }
        public static bool IsGenericParameter(this Type type)
        {
            return type.IsGenericParameter;
        }
        public static bool IsGenericTypeDefinition(this Type type)
        {
            return type.IsGenericTypeDefinition;
        }
        /// <summary>
        /// Follows Type.BaseType, so it returns null for object and for interfaces.
        /// </summary>
        public static Type BaseType(this Type type)
        {
            return type.BaseType;
        }
        public static Assembly Assembly(this Type type)
        {
            return type.Assembly;
        }
    }
}
