using System;
using System.Reflection;

namespace Shark.Components
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public abstract class SharkComponentAttribute : Attribute
    {
        /// <summary>
        /// Reading assembly attributes constructs them, which runs their registration constructors;
        /// the returned arrays themselves are not used.
        /// </summary>
        static SharkComponentAttribute()
        {
            AppDomain.CurrentDomain.AssemblyLoad += OnAssemblyLoad;

            Assembly[] tmpAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            for (int i = 0; i < tmpAssemblies.Length; i++)
            {
                object[] tmpAttributes = tmpAssemblies[i].GetCustomAttributes(typeof(SharkComponentAttribute), false);
            }
        }

        private static void OnAssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            // Assemblies loaded later are scanned only while Framework.AutoLoadComponents is set.
            if (Framework.AutoLoadComponents)
            {
                object[] tmpAttributes = args.LoadedAssembly.GetCustomAttributes(typeof(SharkComponentAttribute), false);
            }
        }
    }
}
