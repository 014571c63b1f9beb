// Stand-ins for two helpers that Json.NET keeps internal; the real Newtonsoft.Json package does
// everything else.
using System;

namespace Newtonsoft.Json.Utilities
{
    public static class ReflectionUtils
    {
        /// <summary>Whether a value of type t can be null: a reference type or a Nullable.</summary>
        public static bool IsNullableType(Type t) =>
            !t.IsValueType || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>));
    }

    public static class StringUtils
    {
        public static string FormatWith(this string format, IFormatProvider provider, object arg0) => string.Format(provider, format, arg0);
    }
}
