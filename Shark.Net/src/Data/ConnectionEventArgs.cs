/*
 * Immutable event payloads about a connection: which connection is involved, why it closed, what
 * error was detected, and which state it moved from and to. Each class sets its values only in its
 * constructor and exposes them read-only.
 */
using System;

namespace Shark.Net.Data
{
    public class ConnectionEventArgs : EventArgs
    {
        public Connection Connection { get; }

        public ConnectionEventArgs(Connection connection) { Connection = connection; }
    }

    public class ConnectionClosedEventArgs : EventArgs
    {
        public ConnectionCloseReason Reason { get; }

        public ConnectionClosedEventArgs(ConnectionCloseReason reason) { Reason = reason; }
    }

    public class ConnectionErrorDetectedEventArgs : EventArgs
    {
        public Exception Error { get; }

        public ConnectionErrorDetectedEventArgs(Exception error) { Error = error; }
    }

    public class ConnectionStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Both states are ConnectionState values, such as Handshaking to Active; the constructor
        /// does not check that they differ.
        /// </summary>
        public ConnectionState OldState { get; }

        public ConnectionState NewState { get; }

        public ConnectionStateChangedEventArgs(ConnectionState oldState, ConnectionState newState)
        {
            OldState = oldState;
            NewState = newState;
        }
    }
}
