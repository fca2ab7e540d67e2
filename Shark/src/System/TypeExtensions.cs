using System;
using System.Collections.Generic;
using System.Linq;

namespace System
{
    /// <summary>
    /// Type and reflection extensions.
    /// </summary>
    /// <creationDate>9/11/2009</creationDate>
    public static class TypeExtensions
    {
        /// <summary>
        /// Gets a more friendly name for the given type.
        /// Example, converts "System.DateTime" to "DateTime"
        /// Reconstructs the class name for generic types:
        /// For type: List<String> returns List<string>
        /// For type: Dictionary<Int32,String> returns Dictionary<int, string>
        /// For nested Generics: IEnumerable<Tuple<Int32,Int32>> returns IEnumerable<Tuple<int, int>>
        /// Maintains nested class names: blah1.blah2.blah3+Foo<bar> returns blah3+Foo<bar>
        /// </summary>
        /// <param name="type">Type to return a friendly name</param>
        /// <param name="includeNamespace">If true, full name will be shown.</param>
        public static string GetFriendlyName(this Type type, bool includeNamespace = true)
        {
            // Keyword aliases win before any other rule, so int prints as "int" even when
            // includeNamespace is true.
            if (_SystemTypeLookup.ContainsKey(type)) return _SystemTypeLookup[type];
            else if (type.IsGenericType)
            {
                // Splitting on the backtick drops the arity suffix, so "List`1" becomes "List";
                // each argument is named recursively with the same includeNamespace.
                return (includeNamespace ? type.GetGenericTypeDefinition().FullName.Split('`')[0] : type.GetGenericTypeDefinition().FullName.Split('`')[0].Split('.').Last()) +
                       "<" + string.Join(", ", type.GetGenericArguments().Select(x => x.GetFriendlyName(includeNamespace)).ToArray()) + ">";
            }
            else
            {
                if (type.IsGenericParameter)
                {
                    // Open generic parameters have no FullName, so their plain name such as "T" is
                    // used.
                    return type.ToString();
                }
                // Without the namespace, only the part after the last dot is kept, so a nested
                // type keeps its "Outer+Inner" form.
                return includeNamespace ? type.FullName.Split('`')[0] : type.FullName.Split('`')[0].Split('.').Last();
            }
        }


        /// <summary>
        /// Types missing from this table fall through to the full-name rules.
        /// </summary>
        static Dictionary<Type, string> _SystemTypeLookup = new Dictionary<Type,string>{
            { typeof(int), "int" }, { typeof(uint), "uint" }, 
            { typeof(short), "short" }, { typeof(ushort), "ushort" },
            { typeof(byte), "byte" }, { typeof(sbyte), "sbyte" },
            { typeof(char), "char" }, { typeof(bool), "bool" },
            { typeof(long), "long" }, { typeof(ulong), "ulong" },
            { typeof(float), "float" }, { typeof(double), "double" },
            { typeof(decimal), "decimal" }, { typeof(string), "string" }, { typeof(object), "object" }
        };
        
    }
}
