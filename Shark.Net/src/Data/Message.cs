/*
 * Builds each message's type through a chain of constructors, where every level ORs in one bit of
 * MessageTypes. As a result, each sealed class ends with one category bit (ProtocolMessage or
 * SharkMessage), one direction bit, and one of Request or Response. Protocol messages fix the
 * transaction ID at 0 and carry only data and state. Shark requests add a service name, and Shark
 * responses add a RequestResult. All values are set once in constructors and exposed read-only.
 */
using Shark.IO;

namespace Shark.Net.Data
{
    /// <summary>
    /// A message on a connection. Protocol messages have transaction ID 0; Shark messages carry the
    /// ID of their request. State is the protocol's own information about the message.
    /// </summary>
    public abstract class Message
    {
        public MessageTypes Type { get; }

        public ulong TransactionID { get; }

        public DataStream Data { get; }

        public object State { get; }

        /// <summary>
        /// Stores the composed type as given. This base does not check that the bits form a valid
        /// combination, so the subclasses are what guarantee one bit of each kind.
        /// </summary>
        protected Message(MessageTypes type, ulong transactionID, DataStream data, object state)
        {
            Type = type;
            TransactionID = transactionID;
            Data = data;
            State = state;
        }
    }

    public abstract class IncomingMessage : Message
    {
        /// <summary>
        /// Adds the Incoming bit to whatever the subclass passes in; for example,
        /// Response|SharkMessage (34) becomes 38.
        /// </summary>
        protected IncomingMessage(MessageTypes type, ulong transactionID, DataStream data, object state)
            : base(type | MessageTypes.Incoming, transactionID, data, state) { }
    }

    public abstract class OutgoingMessage : Message
    {
        /// <summary>
        /// Adds the Outgoing bit; for a protocol request, ProtocolMessage|Request (17) becomes 25.
        /// </summary>
        protected OutgoingMessage(MessageTypes type, ulong transactionID, DataStream data, object state)
            : base(type | MessageTypes.Outgoing, transactionID, data, state) { }
    }

    public abstract class IncomingRequestMessage : IncomingMessage
    {
        /// <summary>
        /// Adds Request to the category. Traced through every level, a
        /// ProtocolIncomingRequestMessage gets 16|1|4 = 21.
        /// </summary>
        protected IncomingRequestMessage(MessageTypes category, ulong transactionID, DataStream data, object state)
            : base(category | MessageTypes.Request, transactionID, data, state) { }
    }

    public abstract class IncomingResponseMessage : IncomingMessage
    {
        protected IncomingResponseMessage(MessageTypes category, ulong transactionID, DataStream data, object state)
            : base(category | MessageTypes.Response, transactionID, data, state) { }
    }

    public abstract class OutgoingRequestMessage : OutgoingMessage
    {
        protected OutgoingRequestMessage(MessageTypes category, ulong transactionID, DataStream data, object state)
            : base(category | MessageTypes.Request, transactionID, data, state) { }
    }

    public abstract class OutgoingResponseMessage : OutgoingMessage
    {
        /// <summary>
        /// Adds Response. Traced through every level, a SharkOutgoingResponseMessage gets 32|2|8 =
        /// 42.
        /// </summary>
        protected OutgoingResponseMessage(MessageTypes category, ulong transactionID, DataStream data, object state)
            : base(category | MessageTypes.Response, transactionID, data, state) { }
    }

    public sealed class ProtocolIncomingRequestMessage : IncomingRequestMessage
    {
        /// <summary>
        /// All four protocol classes hard-code the transaction ID to 0, so protocol messages cannot
        /// be told apart by ID.
        /// </summary>
        public ProtocolIncomingRequestMessage(DataStream data, object state)
            : base(MessageTypes.ProtocolMessage, 0ul, data, state) { }
    }

    public sealed class ProtocolIncomingResponseMessage : IncomingResponseMessage
    {
        public ProtocolIncomingResponseMessage(DataStream data, object state)
            : base(MessageTypes.ProtocolMessage, 0ul, data, state) { }
    }

    public sealed class ProtocolOutgoingRequestMessage : OutgoingRequestMessage
    {
        public ProtocolOutgoingRequestMessage(DataStream data, object state)
            : base(MessageTypes.ProtocolMessage, 0ul, data, state) { }
    }

    public sealed class ProtocolOutgoingResponseMessage : OutgoingResponseMessage
    {
        public ProtocolOutgoingResponseMessage(DataStream data, object state)
            : base(MessageTypes.ProtocolMessage, 0ul, data, state) { }
    }

    public sealed class SharkIncomingRequestMessage : IncomingRequestMessage
    {
        public string ServiceName { get; }

        public SharkIncomingRequestMessage(ulong transactionID, string serviceName, DataStream data, object state)
            : base(MessageTypes.SharkMessage, transactionID, data, state)
        {
            ServiceName = serviceName;
        }
    }

    public sealed class SharkIncomingResponseMessage : IncomingResponseMessage
    {
        public RequestResult Result { get; }

        /// <summary>
        /// Takes no state, so State is always null for incoming Shark responses, unlike the other
        /// seven sealed message classes, which take state from their caller.
        /// </summary>
        public SharkIncomingResponseMessage(ulong transactionID, RequestResult result, DataStream data)
            : base(MessageTypes.SharkMessage, transactionID, data, null)
        {
            Result = result;
        }
    }

    /// <summary>
    /// Converted tells that the data was serialized for this message; nothing reads it.
    /// </summary>
    public sealed class SharkOutgoingRequestMessage : OutgoingRequestMessage
    {
        public string ServiceName { get; }

        public SharkOutgoingRequestMessage(ulong transactionID, string serviceName, DataStream data, bool converted, object state)
            : base(MessageTypes.SharkMessage, transactionID, data, state)
        {
            ServiceName = serviceName;
        }
    }

    public sealed class SharkOutgoingResponseMessage : OutgoingResponseMessage
    {
        /// <summary>
        /// The outcome sent with the response. Its data may be null, which NetworkProtocol.Convert
        /// returns when there is nothing to serialize.
        /// </summary>
        public RequestResult Result { get; }

        public SharkOutgoingResponseMessage(ulong transactionID, RequestResult result, DataStream data, bool converted, object state)
            : base(MessageTypes.SharkMessage, transactionID, data, state)
        {
            Result = result;
        }
    }
}
