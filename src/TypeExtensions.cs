/*
 * Decides which property types Downloader's reflection exports as plain text. Accepted are value
 * types, primitives, a fixed list of reference types that includes two SDK value interfaces,
 * anything whose type code is not Object, and nullables of these.
 */
using System;
using System.Linq;
using Thermo.Chromeleon.Sdk.Interfaces.Types;

namespace ChromeleonDownloader
{
    public static class TypeExtensions
    {
        private static readonly Type[] types = new[] 
        { 
            typeof(string), 
            typeof(decimal), 
            typeof(DateTime), 
            typeof(DateTimeOffset), 
            typeof(TimeSpan), 
            typeof(Guid),
            typeof(Uri),
            typeof(IStringValue),
            typeof(INumericValue),
        };

        /// <summary>
        /// The list needs an exact match, so only a property declared as IStringValue or
        /// INumericValue passes, not one declared as a class implementing them.
        /// </summary>
        public static bool IsSimpleType(this Type type)
        {
            return
                  type.IsValueType ||
                  type.IsPrimitive ||
                  types.Contains(type) ||
                  Convert.GetTypeCode(type) != TypeCode.Object;
        }

        public static bool IsSimpleNullableType(this Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>) && IsSimpleType(Nullable.GetUnderlyingType(type));
        }
    }
}
