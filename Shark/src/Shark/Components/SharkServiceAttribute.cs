/*
 * Assembly attribute that registers a service name and handler type with Services when
 * instantiated, and exposes the returned identifier to subclasses through ServiceRegisteredID.
 */
using System;

namespace Shark.Components
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class SharkServiceAttribute : SharkComponentAttribute
    {
        private int serviceRegisteredID;

        protected int ServiceRegisteredID
        {
            get { return serviceRegisteredID; }
        }

        public SharkServiceAttribute(string name, Type handler)
        {
            serviceRegisteredID = Services.Register(name, handler);
        }
    }
}
