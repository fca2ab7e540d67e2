using System;
using System.IO;
using System.Net;
using Shark.IO;
using Shark.Net.Data;
using Shark.Runtime.Serialization;

namespace Shark.Net
{
    /// <summary>
    /// The rules by which a connection handshakes, reads and writes messages. A connection asks its
    /// protocol which operations it needs, so each answer must turn false once there is nothing to do.
    /// </summary>
    public abstract class NetworkProtocol
    {
        /// <summary>
        /// The endpoint of the local server that accepted the connection, or null.
        /// </summary>
        public IPEndPoint LocalServer { get; internal set; }

        public abstract bool Handshake(ConnectionMode mode, Connection connection, IncomingStream input, OutgoingStream output);

        public abstract bool IsRequestor(Connection connection);

        public abstract bool IsResponder(Connection connection);

        public abstract IncomingMessage ReadMessage(Connection connection, IncomingStream input);

        /// <summary>
        /// Returns false when the message could not be written yet and must be tried again.
        /// </summary>
        public abstract bool WriteMessage(OutgoingMessage message, Connection connection, OutgoingStream output);

        public abstract ProtocolOutgoingRequestMessage GeneratePingMessage();

        public abstract ProtocolOutgoingRequestMessage GenerateCloseMessage();

        public abstract ProtocolOutgoingResponseMessage AnswerPingMessage(ProtocolIncomingRequestMessage message);

        public abstract bool IsPingMessage(ProtocolIncomingRequestMessage message);

        public abstract bool IsCloseMessage(ProtocolIncomingRequestMessage message);

        public virtual void Initialize(Connection connection) { }

        public virtual void Release(Connection connection) { }

        public virtual bool IsClosable(Connection connection) => true;

        public virtual void ProcessProtocolRequest(Connection connection, ProtocolIncomingRequestMessage message) { }

        public virtual void ProcessProtocolResponse(Connection connection, ProtocolIncomingResponseMessage message) { }

        public virtual void FinishProceedMessage(Message message, Connection connection) { }

        public virtual object GenerateResponseState(SharkIncomingRequestMessage request) => null;

        /// <summary>
        /// An active connection always waits for the next message.
        /// </summary>
        public virtual bool IsReadingOperationNeeded(Connection connection) => connection.State == ConnectionState.Active;

        public virtual bool IsWritingOperationNeeded(Connection connection) => connection.NumberOfPendingRequests + connection.NumberOfPendingResponses > 0;

        public virtual bool IsProcessingOperationNeeded(Connection connection) => connection.NumberOfWaitingRequests + connection.NumberOfWaitingResponses > 0;

        /// <summary>
        /// Serializes data for the wire; null stays null, which is sent as length -1.
        /// </summary>
        public virtual DataStream Convert(object data)
        {
            if (data == null) return null;

            DataStream stream = new DataStream();
            Serializer.Default.Serialize(stream, data);
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        /// <summary>
        /// Reads data of the given type; no data gives null, or the default of a value type.
        /// </summary>
        public virtual object Convert(DataStream data, Type type)
        {
            if (data == null) return type.IsValueType ? Activator.CreateInstance(type) : null;

            data.Seek(0, SeekOrigin.Begin);
            return Serializer.Default.Deserialize(data, type);
        }
    }

    public abstract class NetworkProtocol<T> : NetworkProtocol where T : NetworkProtocol<T>, new()
    {
    }
}
