/*
 * Finds a type's public property by name ignoring case, returning the first match or null when
 * there is none.
 */
using System;
using System.Linq;
using System.Reflection;

namespace JalleTro.Library.Extensions
{
    public static class TypeExtensions
    {        
        public static PropertyInfo GetPropertyIgnoreCase(this Type type, string propName)
        {
            return type.GetProperties().FirstOrDefault(x => x.Name.ToLower() == propName.ToLower());
        }
    }
}
