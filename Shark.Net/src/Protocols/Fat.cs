/*
 * Implements a binary message protocol over a connection. Each message is one type byte, then a
 * fixed header, then an optional length-prefixed payload. ReadMessage and WriteMessage pick a
 * private reader or writer from the protocol/shark and request/response flags. A handshake runs
 * first: the active side sends a SynchronizeMode request and then a SynchronizeServices request
 * carrying its service lookup, and the passive side answers each with its own. The partner's
 * name-to-id map is kept in _PartnerServiceLookup, which WriteMessage uses to turn service names
 * into ids on outgoing shark requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

using Shark.Net.Data;

namespace Shark.Net.Protocols
{
	public class Fat : NetworkProtocol<Fat>
	{
		/// <summary>
		/// Both this and IsResponder return true only while the connection state is Active.
		/// </summary>
		public override bool IsRequestor(Connection connection)
		{
			return connection.State == ConnectionState.Active;
		}

		public override bool IsResponder(Connection connection)
		{
			return connection.State == ConnectionState.Active;
		}

		public override IncomingMessage ReadMessage(Connection connection, Shark.IO.IncomingStream input)
		{

			// The type byte is masked before matching, so bits outside the mask do not change
			// which reader runs; any combination outside the four cases is a protocol violation.
			switch ((MessageTypes)(byte)((byte)input.ReadByte() & 51))
			{
				case (MessageTypes.ProtocolMessage | MessageTypes.Request):
					return _ReadProtocolRequest(connection, input);

				case (MessageTypes.ProtocolMessage | MessageTypes.Response):
					return _ReadProtocolResponse(connection, input);

				case (MessageTypes.SharkMessage | MessageTypes.Request):
					return _ReadSharkRequest(connection, input);

				case (MessageTypes.SharkMessage | MessageTypes.Response):
					return _ReadSharkResponse(connection, input);

				default:
					throw new ProtocolViolationException();
			}
		}

		public override bool WriteMessage(OutgoingMessage message, Connection connection, Shark.IO.OutgoingStream output)
		{
			// A request for a service the partner does not have is answered here, before its type
			// byte goes out, so that the partner's stream stays in step.
			if (message is SharkOutgoingRequestMessage request && !_PartnerServiceLookup.ContainsKey(request.ServiceName))
			{
				// Nothing is written for this request. Its reply is queued on the connection as an
				// incoming response with the request's transaction id, UnrecognizedService and no
				// data, and the send still reports success.
				connection.Queue(new SharkIncomingResponseMessage(request.TransactionID,
					RequestResult.UnrecognizedService, null));
				return true;
			}

			// The full type byte is written, but only the four flag bits select the writer below,
			// and the reading side masks the byte the same way.
			output.WriteByte((byte)message.Type);

			switch (message.Type & (MessageTypes.SharkMessage | MessageTypes.ProtocolMessage | MessageTypes.Request | MessageTypes.Response))
			{
				case (MessageTypes.ProtocolMessage | MessageTypes.Request):
					_WriteProtocolRequest(message as ProtocolOutgoingRequestMessage, connection, output);
					break;

				case (MessageTypes.ProtocolMessage | MessageTypes.Response):
					_WriteProtocolResponse(message as ProtocolOutgoingResponseMessage, connection, output);
					break;

				case (MessageTypes.SharkMessage | MessageTypes.Request):
					_WriteSharkRequest(message as SharkOutgoingRequestMessage, connection, output);
					break;

				case (MessageTypes.SharkMessage | MessageTypes.Response):
					_WriteSharkResponse(message as SharkOutgoingResponseMessage, connection, output);
					break;

				default: 
					throw new ProtocolViolationException();
			}

			return true;
		}
		
		public override ProtocolOutgoingRequestMessage GeneratePingMessage()
		{
			// Ping and close carry no payload; the service value in State is what IsPingMessage
			// and IsCloseMessage compare.
			return new ProtocolOutgoingRequestMessage(null, FatServices.Ping);
		}

		public override ProtocolOutgoingRequestMessage GenerateCloseMessage()
		{
			return new ProtocolOutgoingRequestMessage(null, FatServices.Close);
		}

		public override ProtocolOutgoingResponseMessage AnswerPingMessage(ProtocolIncomingRequestMessage message)
		{
			// The ping answer is an OK response tagged with the Ping service and no data.
			return new ProtocolOutgoingResponseMessage(null, new FatResponseInfo
			{
				Result = RequestResult.OK,
				Service = FatServices.Ping
			});
		}

		public override bool IsPingMessage(ProtocolIncomingRequestMessage message)
		{
			return (FatServices)message.State == FatServices.Ping;
		}

		public override bool IsCloseMessage(ProtocolIncomingRequestMessage message)
		{
			return (FatServices)message.State == FatServices.Close;
		}

		public override bool Handshake(ConnectionMode mode, Connection connection, 
			Shark.IO.IncomingStream input, Shark.IO.OutgoingStream output)
		{
			// Any mode other than Active or Passive fails the handshake without touching the
			// streams.
			switch(mode)
			{
			case ConnectionMode.Active:
				return _ActiveHandShake(connection, input, output);

			case ConnectionMode.Passive:
				return _PassivehandShake(connection, input, output);

			default:
				return false;
			}
		}

		/// <summary>
		/// Reads a shark response header: an 8-byte transaction id, a 1-byte result and an 8-byte
		/// payload length.
		/// </summary>
		private SharkIncomingResponseMessage _ReadSharkResponse(Connection connection, Shark.IO.IncomingStream stream)
		{
			using (var reader = new BinaryReader(stream))
			{
				ulong transaction = reader.ReadUInt64();
				byte result = reader.ReadByte();
				long length = reader.ReadInt64();

				Shark.IO.DataStream data = null;

				// Read data if any, otherwise null
				if (length > -1)
				{
					data = new Shark.IO.DataStream();
					stream.CopyTo(data, length, connection.IdleTimeout);
					// The copy leaves the buffer at its end, so it is rewound for whoever reads
					// the message.
					data.Seek(0, SeekOrigin.Begin);
				}

				return new SharkIncomingResponseMessage(transaction, (RequestResult)result, data);
			}
		}

		/// <summary>
		/// Reads a shark request header: an 8-byte transaction id, a 4-byte service id and an
		/// 8-byte payload length.
		/// </summary>
		private SharkIncomingRequestMessage _ReadSharkRequest(Connection connection, Shark.IO.IncomingStream stream)
		{
			using (var reader = new BinaryReader(stream))
			{
				ulong transaction = reader.ReadUInt64();
				int service = reader.ReadInt32();
				long length = reader.ReadInt64();

				Shark.IO.DataStream data = null;

				// Read data if any, otherwise null
				if (length > -1)
				{
					data = new Shark.IO.DataStream();
					stream.CopyTo(data, length, connection.IdleTimeout);
					data.Seek(0, SeekOrigin.Begin);
				}

				// The service id is looked up in the local Services table; an id with no match
				// gives an empty service name.
				return new SharkIncomingRequestMessage(transaction, 
					Services.Get(service)?.Name ?? string.Empty, data, null);
			}
		}

		/// <summary>
		/// Reads a protocol response header: a 4-byte service, a 1-byte result and an 8-byte
		/// payload length.
		/// </summary>
		private ProtocolIncomingResponseMessage _ReadProtocolResponse(Connection connection, Shark.IO.IncomingStream stream)
		{
			using (var reader = new BinaryReader(stream))
			{
				int service = reader.ReadInt32();
				byte result = reader.ReadByte();
				long length = reader.ReadInt64();

				Shark.IO.DataStream data = null;

				// Read data if any, otherwise null
				if (length > -1)
				{
					data = new Shark.IO.DataStream();
					stream.CopyTo(data, length, connection.IdleTimeout);
					data.Seek(0, SeekOrigin.Begin);
				}

				return new ProtocolIncomingResponseMessage(data, new FatResponseInfo
				{
					Service = (FatServices)service, 
					Result = (RequestResult)result
				});
			}
		}

		/// <summary>
		/// Reads a protocol request header: a 4-byte service and an 8-byte payload length.
		/// </summary>
		private ProtocolIncomingRequestMessage _ReadProtocolRequest(Connection connection, Shark.IO.IncomingStream stream)
		{
			using (var reader = new BinaryReader(stream))
			{
				int service = reader.ReadInt32();
				long length = reader.ReadInt64();

				Shark.IO.DataStream data = null;

				// Read data if any, otherwise null
				if (length > -1)
				{
					data = new Shark.IO.DataStream();
					stream.CopyTo(data, length, connection.IdleTimeout);
					data.Seek(0, SeekOrigin.Begin);
				}

				return new ProtocolIncomingRequestMessage(data, (FatServices)service);
			}
		}

		private void _WriteSharkResponse(SharkOutgoingResponseMessage msg, 
			Connection connection, Shark.IO.OutgoingStream stream)
		{
			using(var writer = new BinaryWriter(stream))
			{
				writer.Write(msg.TransactionID);
				writer.Write((byte)msg.Result);

				if(msg.Data != null)
				{
					writer.Write(msg.Data.Length);
					// Rewinding first sends the whole payload, whatever position earlier code left
					// the stream at.
					msg.Data.Seek(0, SeekOrigin.Begin);
					msg.Data.CopyTo(stream, msg.Data.Length, connection.IdleTimeout);
				}
				else
				{
					writer.Write(-1L);
				}
			}
		}

		private void _WriteSharkRequest(SharkOutgoingRequestMessage msg, 
			Connection connection, Shark.IO.OutgoingStream stream)
		{
			using (var writer = new BinaryWriter(stream))
			{
				writer.Write(msg.TransactionID);
				// The id written is the partner's id for this service name, so the partner's
				// Services lookup on read resolves it. WriteMessage has already checked that the
				// name is present.
				writer.Write(_PartnerServiceLookup[msg.ServiceName]);

				if (msg.Data != null)
				{
					writer.Write(msg.Data.Length);
					msg.Data.Seek(0, SeekOrigin.Begin);
					msg.Data.CopyTo(stream, msg.Data.Length, connection.IdleTimeout);
				}
				else
				{
					writer.Write(-1L);
				}
			}
		}

		private void _WriteProtocolResponse(ProtocolOutgoingResponseMessage msg, 
			Connection connection, Shark.IO.OutgoingStream stream)
		{
			// The response state must be a FatResponseInfo, since its service and result form the
			// header.
			var state = msg.State as FatResponseInfo;

			using (var writer = new BinaryWriter(stream))
			{
				writer.Write((int)state.Service);
				writer.Write((byte)state.Result);

				if (msg.Data != null)
				{
					writer.Write(msg.Data.Length);
					msg.Data.Seek(0, SeekOrigin.Begin);
					msg.Data.CopyTo(stream, msg.Data.Length, connection.IdleTimeout);
				}
				else
				{
					writer.Write(-1L);
				}
			}
		}

		private void _WriteProtocolRequest(ProtocolOutgoingRequestMessage msg, 
			Connection connection, Shark.IO.OutgoingStream stream)
		{
			var state = (FatServices)msg.State;

			using (var writer = new BinaryWriter(stream))
			{
				writer.Write((int)state);

				if (msg.Data != null)
				{
					writer.Write(msg.Data.Length);
					msg.Data.Seek(0, SeekOrigin.Begin);
					msg.Data.CopyTo(stream, msg.Data.Length, connection.IdleTimeout);
				}
				else
				{
					writer.Write(-1L);
				}
			}
		}

		private bool _ActiveHandShake(Connection connection,
			Shark.IO.IncomingStream inStream, Shark.IO.OutgoingStream outStream)
		{
			// Offers mode byte 3. The answer's byte is masked to its low two bits: 3 gives 3 and
			// continues, while 4 gives 0 and fails.
			WriteMessage(new ProtocolOutgoingRequestMessage(Convert((byte)3),
				FatServices.SynchronizeMode), connection, outStream);

			var response = ReadMessage(connection, inStream);
			var state = (response.State as FatResponseInfo);

			// The reply must be an OK SynchronizeMode response; anything else ends the handshake
			// before services are exchanged.
			if (!((state != null) && (state.Result == RequestResult.OK) &&
				(state.Service == FatServices.SynchronizeMode)))
			{
				return false;
			}

			var mode = (byte)((byte)Convert(response.Data, typeof(byte)) & 3);

			if ((mode == 0))
			{
				// No common ground, we failed to find a shared mode
				return false;
			}

			// Ok we found a common ground, send services list
			WriteMessage(new ProtocolOutgoingRequestMessage(Convert(Fox.ServiceLookup),
				FatServices.SynchronizeServices), connection, outStream);

			// Get response
			response = ReadMessage(connection, inStream);
			state = (response.State as FatResponseInfo);
			if ((state.Result != RequestResult.OK) || (state.Service != FatServices.SynchronizeServices))
			{
				// Something went wrong
				return false;
			}

			// From here on, WriteMessage can translate service names for shark requests.
			_PartnerServiceLookup = (Dictionary<string, int>)Convert(response.Data,
				typeof(Dictionary<string, int>));

			return true;
		}

		private bool _PassivehandShake(Connection connection,
			Shark.IO.IncomingStream inStream, Shark.IO.OutgoingStream outStream)
		{
			// The passive side expects SynchronizeMode as the very first message; any other
			// service fails at once.
			var request = ReadMessage(connection, inStream);
			var service = (FatServices)request.State;
			if (service != FatServices.SynchronizeMode)
			{
				return false;
			}

			// Send OK and continue with the mode
			WriteMessage(new ProtocolOutgoingResponseMessage(Convert((byte)3), 
				new FatResponseInfo
				{
					Result = RequestResult.OK,
					Service = service
				}), connection, outStream);

			// Same low-two-bit test as the active side, applied to the mode byte the partner
			// offered.
			var mode = (byte)((byte)Convert(request.Data, typeof(byte)) & 3);
			if((mode == 0))
			{
				// No common ground, we failed to find a shared mode
				return false;
			}

			// We have a shared mode, stuff can start happening.
			request = ReadMessage(connection, inStream);
			service = (FatServices)request.State;
			if((service != FatServices.SynchronizeServices))
			{
				return false;
			}

			// Answers with this side's lookup, then keeps the one the active side sent in its
			// request.
			WriteMessage(new ProtocolOutgoingResponseMessage(Convert(Fox.ServiceLookup), 
					new FatResponseInfo
					{
						Result = RequestResult.OK,
						Service = service
					}), connection, outStream);

			_PartnerServiceLookup = (Dictionary<string, int>)Convert(request.Data, 
				typeof(Dictionary<string, int>));

			return true;
		}

		/// <summary>
		/// Maps each service name to the partner's numeric id. It is null until a handshake stores
		/// the partner's map.
		/// </summary>
		private Dictionary<string, int> _PartnerServiceLookup = null;
	}
}
