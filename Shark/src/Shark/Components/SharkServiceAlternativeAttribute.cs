/*
 * Assembly attribute whose constructor passes an original and an alternative service name to
 * Services.RegisterAlternative when the attribute is instantiated.
 */
using System;

namespace Shark.Components
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class SharkServiceAlternativeAttribute : SharkComponentAttribute
    {
        public SharkServiceAlternativeAttribute(string orgName, string altName)
        {
            Services.RegisterAlternative(orgName, altName);
        }
    }
}
