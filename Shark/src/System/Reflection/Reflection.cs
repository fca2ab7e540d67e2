using System;
using System.Linq;
using System.Reflection;

namespace System.Reflection
{
    /// <summary>
    /// Methods extension for System.Reflection.
    /// </summary>
    public static class AssemblyExtensions
    {
        /// <summary>
        /// Gets friendly name of an assembly.
        /// </summary>
        /// <param name="asm">Instance assembly.</param>
        /// <returns>Friendly named of the assembly.</returns>
        public static string GetFriendlyName(this Assembly asm)
        {
            // The display name is the part before the first comma, such as "mscorlib" from
            // "mscorlib, Version=...".
            string fullName = asm.FullName;
            // This assumes FullName contains a comma; IndexOf returning -1 would make Substring
            // throw.
            return fullName.Substring(0, fullName.IndexOf(","));
        }
    }
    
    /// <summary>
    /// Methods extension for MethodBase.
    /// </summary>
    public static class MethodBaseExtensions
    {
        /// <summary>
        /// Gets friendly name of a method.
        /// </summary>
        /// <param name="method">Instance method.</param>
        /// <returns>Friendly name of the method.</returns>
        public static string GetFriendlyName(this MethodBase method, bool includeNamespace = true)
        {
            // Generic methods have their arguments rebuilt with friendly type names; other methods
            // use ToString unchanged, with the CLR's own type spellings.
            return method.IsGenericMethod ?
                   method.Name + "<" +
                   string.Join(", ", method.GetGenericArguments().Select(x => x.GetFriendlyName(includeNamespace)).ToArray()) +
                   ">"
                   :
                   method.ToString();
        }
    }
}
