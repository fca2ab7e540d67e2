namespace POS.Data.Synchronization
{
    using System;

    /// <summary>
    /// Represents errors that occur when contracting sync instruction
    /// </summary>
    public class SyncInstructionContractException : Exception
    {
        /// <summary>
        /// Creates an instance of <see cref="SyncInstructionContractException"/>
        /// </summary>
        public SyncInstructionContractException() : base() { }
        /// <summary>
        /// Creates an instance of <see cref="SyncInstructionContractException"/> with the specified message
        /// </summary>
        /// <param name="message">The error message to build the new excepton</param>
        public SyncInstructionContractException(string message) : base(message) { }
    }
}
