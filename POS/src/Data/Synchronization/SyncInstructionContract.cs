/*
 * Keeps a two-way registry between sync instruction types and integer codes. It is filled each
 * time this attribute is constructed and read through the two static Get overloads. Both maps are
 * guarded by a single lock on InstructionTypeCode.
 */
namespace POS.Data.Synchronization
{
    using Shark;
    using Shark.Components;
    using Shark.Utilities;
    using System;
    using System.Collections.Generic;

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class SyncInstructionContract : SharkComponentAttribute
    {
        static Dictionary<Type, int> InstructionTypeCode = new Dictionary<Type, int>();
        static Dictionary<int, Type> InstructionCodeType = new Dictionary<int, Type>();

        public static int Get(Type type)
        {
            lock (InstructionTypeCode)
            {
                if (InstructionTypeCode.ContainsKey(type)) return InstructionTypeCode[type];
            }

            // Unregistered types map to 0, so 0 acts as the "no code" value.
            return 0;
        }

        public static Type Get(Int32 code)
        {
            lock (InstructionTypeCode)
            {
                if (InstructionCodeType.ContainsKey(code)) return InstructionCodeType[code];
            }

            return null;
        }

        public SyncInstructionContract(Int32 code, Type type)
        {
            lock (InstructionTypeCode)
            {
                // Registering a code again for the same type is allowed; registering it for a
                // different type throws. A type given a second code leaves its old code still
                // mapped to it in InstructionCodeType.
                if (InstructionTypeCode.ContainsValue(code) && type != InstructionCodeType[code])
                    throw new SyncInstructionContractException("Code " + code + " is already used by " + InstructionCodeType[code].AssemblyQualifiedName);

                InstructionTypeCode[type] = code;
                InstructionCodeType[code] = type;

                if (Framework.LogEnabled) Log<SyncInstruction>.Information("Code [" + code + "] is registered for SyncInstruction of type [" + type.GetFriendlyName(true) + "]");
            }
        }
    }
}
