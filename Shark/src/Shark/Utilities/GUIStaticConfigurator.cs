using Shark.Components;
using Shark.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Shark.Utilities
{
    /// <summary>
    /// Represents the shark component attribute which allows static configurator to be registered before Framework manager initialisation.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true, Inherited = false)]
    public class GUIStaticConfiguratorAttribute : SharkComponentAttribute
    {
        /// <summary>
        /// Registration happens when the runtime builds the attribute instance, that is, when
        /// assembly attributes are read, not when the assembly loads.
        /// </summary>
        public GUIStaticConfiguratorAttribute(Type type)
        {
            GUIStaticConfigurators.Register(type);
        }

        public GUIStaticConfiguratorAttribute(Type type, string category, string displayName, string description)
        {
            GUIStaticConfigurators.Register(type, category, displayName, description);
        }
    }

    /// <summary>
    /// Represents the information about GUI static configurator.
    /// </summary>
    public class GUIStaticConfiguratorInfo
    {
        /// <summary>
        /// Gets the configurator type.
        /// </summary>
        public Type Configurator { get; private set; }

        /// <summary>
        /// Gets the category of the configurator.
        /// </summary>
        public string Category { get; private set; }

        /// <summary>
        /// Gets the description of the configurator.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Gets the display name of the configurator.
        /// </summary>
        public string DisplayName { get; private set; }

        internal GUIStaticConfiguratorInfo(Type configurator, string category, string displayName, string description)
        {
            this.Configurator = configurator;

            this.Category = category;
            this.DisplayName = displayName;
            this.Description = description;
        }
    }

    public static class GUIStaticConfigurators
    {
        /// <summary>
        /// Keyed by type, so each configurator type is registered at most once.
        /// </summary>
        private static Dictionary<Type, GUIStaticConfiguratorInfo> RegisteredConfigurators = new Dictionary<Type, GUIStaticConfiguratorInfo>();

        /// <summary>
        /// Gets all registered GUI static configurators.
        /// </summary>
        public static GUIStaticConfiguratorInfo[] All
        {
            get { lock (RegisteredConfigurators) { return RegisteredConfigurators.Values.ToArray(); } }
        }

        /// <summary>
        /// Registers a GUI static configurator.
        /// </summary>
        public static bool Register(Type type)
        {
            // Only attributes declared directly on the type are read, because inherit is false.
            var _Supports = type.GetCustomAttributes(typeof(GUISupportAttribute), false);

            // A type without GUISupport is filed under "Miscellaneous" with its friendly name and
            // an empty description.
            if (_Supports == null || _Supports.Length == 0)
                return Register(type, "Miscellaneous", type.GetFriendlyName(true), "");

            // AllowMultiple is false on GUISupport, so the first entry is the only one.
            var _Support = _Supports[0] as GUISupportAttribute;

            return Register(type, _Support.Category, _Support.DisplayName, _Support.Description);
        }

        /// <summary>
        /// Registers a GUI static configurator.
        /// </summary>
        public static bool Register(Type type, string category, string displayName, string description)
        {
            lock (RegisteredConfigurators)
            {
                // A duplicate registration keeps the first info and still reports success; later
                // category or name values are dropped.
                if (RegisteredConfigurators.ContainsKey(type))
                    return true;

                RegisteredConfigurators[type] = new GUIStaticConfiguratorInfo(type, category, displayName, description);
            }

            // Always true; the return value carries no failure signal.
            return true;
        }
    }
}
