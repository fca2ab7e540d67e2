/*
 * Assembly attribute whose constructor registers the given type with Automations whenever the
 * attribute is instantiated.
 */
using System;

namespace Shark.Components
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class SharkAutomationAttribute : SharkComponentAttribute
    {
        public SharkAutomationAttribute(Type automationType)
        {
            Automations.Register(automationType);
        }
    }
}
