/*
 * Drives component discovery. The static constructor hooks assembly loading and scans every
 * assembly that is already loaded. Each scan reads the assembly's component attributes and then
 * registers its classes marked with ServiceAttribute under their full names.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Shark.Components
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public abstract class SharkComponentAttribute : Attribute
    {
        /// <summary>
        /// Subscribing before taking the snapshot of loaded assemblies means an assembly loaded
        /// during the scan still raises the event.
        /// </summary>
        static SharkComponentAttribute()
        {
            AppDomain.CurrentDomain.AssemblyLoad += OnAssemblyLoad;

            Assembly[] tmpAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            for (int i = 0; i < tmpAssemblies.Length; i++)
            {
                // Reading the attributes makes the runtime construct each one, and the derived
                // attributes' constructors perform the registrations; the returned array itself is
                // not used.
                object[] tmpAttributes = tmpAssemblies[i].GetCustomAttributes(typeof(SharkComponentAttribute), false);
                RegisterServiceClasses(tmpAssemblies[i]);
            }
        }

        /// <summary>
        /// Registers the classes marked with <see cref="ServiceAttribute"/>; only assemblies built
        /// on this one can hold them.
        /// </summary>
        private static void RegisterServiceClasses(Assembly assembly)
        {
            Assembly shark = typeof(ServiceAttribute).Assembly;
            if (assembly != shark && !assembly.GetReferencedAssemblies().Any(name => name.Name == shark.GetName().Name))
                return;

            Type[] types;
            // When some types fail to load, the exception's Types array still holds the loadable
            // ones, with null in place of the rest, hence the null check below.
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types; }

            foreach (Type type in types)
                if (type != null && type.IsDefined(typeof(ServiceAttribute), false))
                    Services.Register(type.FullName, type);
        }

        private static void OnAssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            // Later assemblies are scanned only while Framework.AutoLoadComponents is true; one
            // loaded while it is false is not scanned here.
            if (Framework.AutoLoadComponents)
            {
                object[] tmpAttributes = args.LoadedAssembly.GetCustomAttributes(typeof(SharkComponentAttribute), false);
                RegisterServiceClasses(args.LoadedAssembly);
            }
        }
    }
}
