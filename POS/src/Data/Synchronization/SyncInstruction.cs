/*
 * Gives each sync instruction its registered type code, or 0 if unregistered.
 */
namespace POS.Data.Synchronization
{
    public abstract class SyncInstruction
    {
        public int InstructionCode { get { return SyncInstructionContract.Get(this.GetType()); } }
    }
}
