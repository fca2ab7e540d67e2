using System;

namespace Shark.Components
{
    /// <summary>
    /// Registers the handler class it marks as a service under the class's full name, when the
    /// component attributes of its assembly are read.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ServiceAttribute : Attribute
    {
    }
}
