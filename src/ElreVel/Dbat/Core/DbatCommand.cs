/*
 * Frames typed commands for a binary stream protocol and packs or unpacks their payload fields. A
 * DbatCommand holds a command id and an in-memory payload. Built with only an id, it is filled
 * through the Write methods. Built from bytes, or filled by DecodeFrom, it is read back with the
 * Read methods in the same order the fields were written. EncodeTo wraps the payload in a
 * size-and-id header and a size-and-magic footer, and DecodeFrom checks that frame before handing
 * the bytes to SetPayload.
 */
using System;
using System.IO;
using System.Text;

namespace ElreVel.Dbat.Core
{
	// Converts from an object array to a bytestream and vice versa.
	// Assumes a 5 byte header. See comment in network protocol.
	public class DbatCommand
	{
		//////////////////////////////////////////////////////////////////
		// Defines
		//////////////////////////////////////////////////////////////////
		public const int HEADER_SIZE = 5;
		/// <summary>
		/// The footer is the 4-byte packet size repeated and then the 4-byte MAGIC, 8 bytes in all;
		/// the 5-byte header is the 4-byte packet size plus the 1-byte command id.
		/// </summary>
		public const int FOOTER_SIZE = 8;
		/// <summary>
		/// Written last in every packet by EncodeTo; DecodeFrom rejects a packet whose last four
		/// bytes differ from it.
		/// </summary>
		public const int MAGIC = 0x08240824;

		/// <summary>
		/// Values follow declaration order and EncodeTo sends them as a single byte, so entries
		/// must not be reordered or removed and the count must stay below 256; the five DEPRECATED
		/// entries hold their slots so that AtoS_AutomationCommand stays at 32.
		/// </summary>
		public enum CommandId
		{
			GtoS_ConnectSetClientInfo,
			GtoS_DefineProductSpec,
			GtoS_HeartBeat,
			GtoS_LogStat,
			GtoS_LogEvent,
			StoG_PerformAction,
			StoG_RequestDefineClientSpec,
			AtoS_ConnectRequestClientList,
			AtoS_RequestProductSpec,
			AtoS_SubscribeToState,
			AtoS_UnsubscribeToState,
			AtoS_QuerySavedSessions,
            AtoS_LoadSession,
            AtoS_GetRecentSessions,
            AtoS_PerformClientAction,
			StoA_StateResponse,
			StoA_ClientListChange,
			StoA_ProductSpecResponse,
			StoA_DataQueryResult,
			StoA_SessionList,
            GtoS_SessionCommand,
            GtoS_ActionResponse,
            AtoS_UnloadSession,
            AtoS_SessionModify,
			StoA_ForwardActionResponse,
			StoA_ProductList,
			GtoS_UpdateTestCases,
			DEPRECATED_1,
			DEPRECATED_2,
			DEPRECATED_3,
			DEPRECATED_4,
			DEPRECATED_5,
            AtoS_AutomationCommand,	// [clientId] AutomationCommandId subCmdId, [payload]
            StoA_AutomationResponse, // [clientId] AutomationResponseId subCmdId, [payload]
			TestRailCommandRequest, //[clientId] TestCommandRequestId subCmdId
			TestRailCommandResponse,	
			AtoS_GenericServerCommand, //[clientId] GenericServerCommandId subCmdId
			StoA_GenericServerResponse,
			GtoS_SessionModify,
			AtoS_RequestContentsOfFile, //[clientId] filename, chunkId, sizeOfChunk
			StoA_FileContentsResponse, //[clientId] filename, boolResult, chunkIndex, totalNumberOfChunks, chunkSize, ...binarydata
			AtoS_GetRunningProcesses, //[clientId]
			StoA_RunningProcessesResponse, //[clientId] bool result, text
            AtoS_SendUnixCommand, //[clientId] bool sudo, unix command
            
			/// <summary>
			/// EndOfCommands sits after the last command, at value 44.
			/// </summary>
			EndOfCommands
		}

		/// <summary>
		/// Like the other sub-command enums here, values follow declaration order, so inserting an
		/// entry in the middle shifts every later value.
		/// </summary>
		public enum TestRailCommandId
		{
			CreateTestRun,					// Create a run with name. Returns with a run unique run id
			CloseTestRun,					// Close the run with testrail.
											
			AddTestCaseToRun,				// Adds a testcase as a string containing the testcases magic+id.
			UpdateTestCaseInRun,			// Updates a testcase in the form magic+id+arrayOfResults.
		}

		public enum SubscriptionType
		{
			/// <summary>
			/// Get is pinned to 0 and the other two follow as 1 and 2.
			/// </summary>
			Get = 0,
			GetAndSubscribe,
			Subscribe
		}

		public enum AutomationCommandId
		{
			GetProductList,
			GetPlanList,
			SavePlan,
			DeletePlan,
			GetPlan,
			GetCases
		}

		public enum AutomationResponseId
		{
			ProductList = 0,
			PlanList,
			PlanListChanges,
			PlanData,
			CaseList
		}
		
		public enum SessionCommandId
		{
			StartSession,
			EndSession,
			DeleteLastSession,
			DeleteAllSessions,
			SpliceSession,
			SetTTL,
			AddTags,
			RemoveTags
		}

		public enum GenericServerCommandId
		{
			AddDeviceNameAlias,
			Shutdown,
			RequestConnectionInfo,
			RequestSessionInfo,
			ConnectionHeartbeat,
			Restart,
			RollDown,
			UpdateServerSettings	// NOTE: Only modifies the server settings, does not save them (shutdown/restart would allow a save)
		}

		public enum GenericServerResponseId
		{
			DeviceNameAliasChanged,
			ConnectionInfo,
			SessionInfo
		}
		
		/// <summary>
		/// Ordinals are part of the encoding: scalars are 0 to 5, String 6, the matching arrays 7
		/// to 12 (each scalar plus 7, which GetFieldIdForObject relies on), the compressed kinds 13
		/// and 14, and DynamicFields 15. WriteDynamicField emits these same numbers as tags.
		/// </summary>
		public enum FieldId
		{
			Int8,
			Int16,
			Int32,
			Int64,
			Float32,
			Float64,
			String,
			Int8Array,
			Int16Array,
			Int32Array,
			Int64Array,
			Float32Array,
			Float64Array,
			CompressedString,
			CompressedByteArray,
            /// <summary>
            /// Only the two vector readers handle DynamicFields, where each element carries its own
            /// one-byte FieldId tag; ReadField, WriteTypedField and GetNativeTypeForFieldId throw
            /// for it.
            /// </summary>
            DynamicFields
		}

		//////////////////////////////////////////////////////////////////
		// Instance data
		//////////////////////////////////////////////////////////////////
		public CommandId Id;
		/// <summary>
		/// Holds the payload bytes only; the header and footer are never stored in it.
		/// </summary>
		private DbatMemoryStream Payload;
		/// <summary>
		/// Set by the parameterless constructor and the id-plus-bytes constructor; null after the
		/// id-only constructor, so Read calls need a command made one of the other ways.
		/// </summary>
		private BinaryReader Reader;
		/// <summary>
		/// Set only by the id-only constructor; the other constructors leave it null, so every
		/// instance Write method needs a command built with just an id.
		/// </summary>
		private BinaryWriter Writer;

		//////////////////////////////////////////////////////////////////
		// Constructors
		//////////////////////////////////////////////////////////////////
		public DbatCommand()
		{
			// An empty command with a reader over its payload; DecodeFrom can fill it through
			// SetPayload.
			Payload = new DbatMemoryStream();
			Reader = new BinaryReader(Payload);
		}

		/// <summary>
		/// Starts an outgoing command: fields are appended through Writer and then framed by
		/// EncodeTo.
		/// </summary>
		public DbatCommand(CommandId id)
		{
			Id = id;
			Payload = new DbatMemoryStream();
			Reader = null;
			Writer = new BinaryWriter(Payload);
		}

		/// <summary>
		/// Wraps already received payload bytes for reading under the given id.
		/// </summary>
		public DbatCommand(CommandId id, byte[] payload)
		{
			Id = id;
			Payload = new DbatMemoryStream(payload, false);
			Reader = new BinaryReader(Payload);
		}

		//////////////////////////////////////////////////////////////////
		// Utility
		//////////////////////////////////////////////////////////////////
		public static FieldId GetFieldIdForObject(object obj)
		{
			// Maps a value's runtime type to a FieldId. Arrays add the Int8Array offset 7 to the
			// element's scalar code, so an int[] gives 2 + 7 = 9, Int32Array. Types outside the
			// listed codes fall back to Int8, and a null obj throws on GetType.
			var isArray = 0;
			var t = obj.GetType();
			if (t.IsArray)
			{
				isArray = (int)FieldId.Int8Array;
				t = t.GetElementType();
			}

			switch(Type.GetTypeCode(t))
			{
				case TypeCode.Byte:		return (FieldId)(0 + isArray);	// byte = 0, Int8
				case TypeCode.Int16:	return (FieldId)(1 + isArray);	// short = 1, Int16
				case TypeCode.Int32:	return (FieldId)(2 + isArray);	// int = 2, Int32
				case TypeCode.Int64:	return (FieldId)(3 + isArray);	// long = 3, Int64
				case TypeCode.Single:	return (FieldId)(4 + isArray);	// float = 4, Float32
				case TypeCode.Double:	return (FieldId)(5 + isArray);	// double = 5, float64
				case TypeCode.String:	return FieldId.String;
				default:				return FieldId.Int8;
			}
		}

		/// <summary>
		/// Inverse of the mapping above for the scalar, string and plain array ids;
		/// CompressedString, CompressedByteArray, DynamicFields and any out-of-range value throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		public static Type GetNativeTypeForFieldId(FieldId id)
		{
			switch(id)
			{
				case FieldId.Int8:			return typeof(byte);
				case FieldId.Int16:			return typeof(short);
				case FieldId.Int32:			return typeof(int);
				case FieldId.Int64:			return typeof(long);
				case FieldId.Float32:		return typeof(float);
				case FieldId.Float64:		return typeof(double);
				case FieldId.String:		return typeof(string);
				case FieldId.Int8Array:		return typeof(byte[]);
				case FieldId.Int16Array:	return typeof(short[]);
				case FieldId.Int32Array:	return typeof(int[]);
				case FieldId.Int64Array:	return typeof(long[]);
				case FieldId.Float32Array:	return typeof(float[]);
				case FieldId.Float64Array:	return typeof(double[]);
			}

			throw new ArgumentOutOfRangeException();
		}


		//////////////////////////////////////////////////////////////////
		// Read/write operations
		//////////////////////////////////////////////////////////////////
		public bool HasDataToRead
		{
			// True while the read position is before the end, so a caller can keep reading fields
			// until the payload is used up.
			get { return Payload.Position < Payload.Length; }
		}

		public bool IsEmpty
		{
			get { return Payload.Length == 0; }
		}

		public bool CanWrite
		{
			get { return Payload.CanWrite; }
		}

		public bool CanRead
		{
			get { return Payload.CanRead; }
		}

		public int Capacity
		{
			// DecodeFrom compares this with the incoming payload size to decide whether to reuse
			// the existing buffer.
			get { return Payload.Capacity; }
		}
		
		/// <summary>
		/// Rewinds to the start so the command can be read again or refilled; a writable payload is
		/// also cut to zero length, while a read-only one keeps its bytes.
		/// </summary>
		public void Reset()
		{
			Payload.Seek(0, SeekOrigin.Begin);

			if (Payload.CanWrite)
				Payload.SetLength(0);
		}

		/// <summary>
		/// Installs the first length bytes of payload under the given id; DecodeFrom calls it only
		/// after the footer checks pass.
		/// </summary>
		public void SetPayload(CommandId id, byte[] payload, int length)
		{
			Id = id;
			Payload.Initialize(payload, 0, length, false, true);
		}

		/// <summary>
		/// Writes one frame: packet size, id byte, payload, packet size again, then MAGIC. Integers
		/// go out byte by byte, so workingBuffer needs at least 4 bytes. Example: a 10-byte payload
		/// gives packetSize 5 + 10 + 8 = 23.
		/// </summary>
		public void EncodeTo(Stream stream, byte[] workingBuffer)
		{
			var packetSize = HEADER_SIZE + (int)Payload.Length + FOOTER_SIZE;

			WriteToStream(stream, packetSize, workingBuffer);
			// The id is narrowed to one byte, which is why CommandId values must stay below 256.
			WriteToStream(stream, (byte)Id, workingBuffer);
			Payload.WriteTo(stream);
			WriteToStream(stream, packetSize, workingBuffer);
			WriteToStream(stream, MAGIC, workingBuffer);
		}

		/// <summary>
		/// Splits value into four bytes, least significant first, whatever the machine's byte
		/// order; 23 is written as 17 00 00 00.
		/// </summary>
		private static void WriteToStream(Stream stream, int value, byte[] workingBuffer)
		{
			workingBuffer[0] = (byte)value;
			workingBuffer[1] = (byte)(value >> 8);
			workingBuffer[2] = (byte)(value >> 16);
			workingBuffer[3] = (byte)(value >> 24);
			stream.Write(workingBuffer, 0, 4);
		}

		private static void WriteToStream(Stream stream, byte value, byte[] workingBuffer)
		{
			workingBuffer[0] = value;
			stream.Write(workingBuffer, 0, 1);
		}

		/// <summary>
		/// Reads one frame produced by EncodeTo into command. Returns false, with command's Id
		/// unchanged, when the size is too small, the stream cannot supply the bytes, or the footer
		/// does not match. Exceptions thrown by SimpleBinaryReader are not caught here.
		/// </summary>
		public static bool DecodeFrom(DbatCommand command, Stream stream)
		{
			var packetSize = SimpleBinaryReader.ReadInt32(stream);
			// The payload length is derived from the total: a packetSize of 23 yields 23 - 5 - 8 =
			// 10 bytes.
			var payloadSize = packetSize - HEADER_SIZE - FOOTER_SIZE;

            // Ugly problem with morons putting conversion view toolbar and such on android phones/tabs
            // Temporary fix of simply dismissing the command
            if (payloadSize < 0)
			{
				// A packetSize under 13 gives a negative payload length, and the frame is rejected
				// right after its first four bytes.
				return false;
			}

			var commandId = (CommandId)SimpleBinaryReader.ReadByte(stream);
			// Reuses the command's own buffer when it is big enough. Otherwise it starts with at
			// most 64 KiB, so a large declared size is not allocated before its bytes arrive. A
			// reused buffer is overwritten before the footer is checked.
			var payload   = (command.Payload.Capacity >= payloadSize) ? command.Payload.GetBuffer() : new byte[Math.Min(payloadSize, 64 * 1024)];
			var received  = 0;

			// Grow the buffer only as the payload bytes actually arrive.
			while (received < payloadSize)
			{
				// Doubles a full buffer, capped at payloadSize. For payloadSize 200000 on a fresh
				// buffer the sizes go 65536, 131072, 200000, and the reads are 65536, 65536 and
				// 68864 bytes.
				if (payload.Length == received)
				{
					var grown = new byte[(int)Math.Min((long)payloadSize, payload.Length * 2L)];
					Buffer.BlockCopy(payload, 0, grown, 0, received);
					payload = grown;
				}

				// Fills up to the end of the current buffer or of the payload, whichever comes
				// first.
				var chunk = Math.Min(payload.Length, payloadSize) - received;

				if (!SimpleBinaryReader.ReadBytes(stream, payload, received, chunk))
					return false;

				received += chunk;
			}

			// The footer repeats the leading size; a mismatch with it or with MAGIC marks the
			// frame as invalid.
			var startPacketSize = SimpleBinaryReader.ReadInt32(stream);
			var magic 			= SimpleBinaryReader.ReadInt32(stream);

			// The footer size field and the magic number field shouldn't be messed up.
			// it is an error if they don't match.
			if (startPacketSize != packetSize || magic != MAGIC)
				return false;

			// Only here does the command change, to the received id and the first payloadSize
			// bytes of the buffer.
			command.SetPayload(commandId, payload, payloadSize);
			return true;
		}

		public override string ToString()
		{
            return string.Format("[DbatCommand CommandId={0} Payload.Length={1}]", Id, Payload.Length);
		}

        public void WriteTypedField(FieldId type, object value)
        {
            // Needs Writer, so only commands built with just an id can use this overload.
            WriteTypedField(Writer, type, value);
        }

		/// <summary>
		/// Writes value with no type tag, unboxed to the exact type the FieldId names, so a boxed
		/// int passed as Int64 throws InvalidCastException. Strings and arrays get a 4-byte
		/// byte-count prefix; the compressed kinds and DynamicFields throw.
		/// </summary>
		public static void WriteTypedField(BinaryWriter bw, FieldId type, object value)
		{
			switch(type)
			{
				case FieldId.Int8: bw.Write((byte)value); break;
				case FieldId.Int16: bw.Write((short)value); break;
				case FieldId.Int32: bw.Write((int)value); break;
				case FieldId.Int64: bw.Write((long)value); break;
				case FieldId.Float32: bw.Write((float)value); break;
				case FieldId.Float64: bw.Write((double)value); break;
				case FieldId.String: WriteString(bw, (string)value); break;
				case FieldId.Int8Array: WriteByteArray(bw, (byte[])value); break;
				case FieldId.Int16Array: WriteShortArray(bw, (short[])value); break;
				case FieldId.Int32Array: WriteIntArray(bw, (int[])value); break;
				case FieldId.Int64Array: WriteLongArray(bw, (long[])value); break;
				case FieldId.Float32Array: WriteFloatArray(bw, (float[])value); break;
				case FieldId.Float64Array: WriteDoubleArray(bw, (double[])value); break;
				default: throw new ArgumentOutOfRangeException();
			}
		}

        /// <summary>
        /// Writes a one-byte FieldId tag and then the value, so ReadFieldType followed by ReadField
        /// decodes it. Unsigned integers share the tag of the signed type of the same width and
        /// come back signed: a ushort 65535 reads as short -1. Strings use the framework UTF-8
        /// encoder with a byte-length prefix.
        /// </summary>
        public static void WriteDynamicField(BinaryWriter bw, object obj)
        {
            switch (Type.GetTypeCode(obj.GetType()))
            {
            case TypeCode.Byte:     bw.Write((byte)0); bw.Write((byte)obj); break;
            case TypeCode.Int16:    bw.Write((byte)1); bw.Write((short)obj); break;
            case TypeCode.UInt16:   bw.Write((byte)1); bw.Write((ushort)obj); break;
            case TypeCode.Int32:    bw.Write((byte)2); bw.Write((int)obj); break;
            case TypeCode.UInt32:   bw.Write((byte)2); bw.Write((uint)obj); break;
            case TypeCode.Int64:    bw.Write((byte)3); bw.Write((long)obj); break;
            case TypeCode.UInt64:   bw.Write((byte)3); bw.Write((ulong)obj); break;
            case TypeCode.Single:   bw.Write((byte)4); bw.Write((float)obj); break;
            case TypeCode.Double:   bw.Write((byte)5); bw.Write((double)obj); break;
            case TypeCode.String:   bw.Write((byte)6); var strBytes = Encoding.UTF8.GetBytes((string)obj); bw.Write(strBytes.Length); bw.Write(strBytes); break;
            default:
                // Array types have TypeCode.Object, so they reach this default branch and are
                // tagged by their element type instead.
                if (obj.GetType().IsArray)
                {
                    WriteDynamicFieldArray(bw, obj);
                    return;
                }
                throw new ArgumentException("Unsupported type:" + obj.GetType());
            }
        }

        /// <summary>
        /// Tags 7 to 12 match the FieldId array ids, and the prefix is the byte length, not the
        /// element count: an int[3] writes 9, then 12, then three 4-byte values. Other element
        /// types, string included, throw ArgumentException.
        /// </summary>
        public static void WriteDynamicFieldArray(BinaryWriter bw, object obj)
        {
            var elemType = obj.GetType().GetElementType();

            switch (Type.GetTypeCode(elemType))
            {
            case TypeCode.Byte: bw.Write((byte)7); var bArr = (byte[])obj; bw.Write(bArr.Length); bw.Write(bArr); break;
            case TypeCode.Int16: bw.Write((byte)8); var shArr = (short[])obj; bw.Write(shArr.Length * 2); foreach (var el in shArr) { bw.Write(el); } break;
            case TypeCode.UInt16: bw.Write((byte)8); var ushArr = (ushort[])obj; bw.Write(ushArr.Length * 2); foreach (var el in ushArr) { bw.Write(el); } break;
            case TypeCode.Int32: bw.Write((byte)9); var intArr = (int[])obj; bw.Write(intArr.Length * 4); foreach (var el in intArr) { bw.Write(el); } break;
            case TypeCode.UInt32: bw.Write((byte)9); var uintArr = (uint[])obj; bw.Write(uintArr.Length * 4); foreach (var el in uintArr) { bw.Write(el); } break;
            case TypeCode.Int64: bw.Write((byte)10); var lzArr = (long[])obj; bw.Write(lzArr.Length * 8); foreach (var el in lzArr) { bw.Write(el); } break;
            case TypeCode.UInt64: bw.Write((byte)10); var lzuArr = (ulong[])obj; bw.Write(lzuArr.Length * 8); foreach (var el in lzuArr) { bw.Write(el); } break;
            case TypeCode.Single: bw.Write((byte)11); var flArr = (float[])obj; bw.Write(flArr.Length * 4); foreach (var el in flArr) { bw.Write(el); } break;
            case TypeCode.Double: bw.Write((byte)12); var dbArr = (double[])obj; bw.Write(dbArr.Length * 8); foreach (var el in dbArr) { bw.Write(el); } break;
            default:
                throw new ArgumentException("Unsupported type:" + obj.GetType());
            }
        }

        public void WriteInt8(byte value)
        {
            // The instance Write methods append little-endian values through Writer and throw
            // NullReferenceException unless the command was built with the id-only constructor.
            Writer.Write(value);
        }

        public void WriteInt16(short value)
        {
            Writer.Write(value);
        }

        public static void WriteInt32(BinaryWriter writer, int value)
        {
            // Static form for a caller-supplied writer.
            writer.Write(value);
        }

        public void WriteInt32(int value)
        {
            Writer.Write(value);
        }

        public void WriteInt64(long value)
        {
            Writer.Write(value);
        }

        public void WriteFloat32(float value)
        {
            Writer.Write(value);
        }

        public void WriteFloat64(double value)
        {
            Writer.Write(value);
        }

        /// <summary>
        /// Counts UTF-8 bytes one UTF-16 unit at a time and must match WriteStringAsUTF8Bytes
        /// exactly, because the result becomes the length prefix: 'A' counts 1, 'é' (0xE9) 2, '€'
        /// (0x20AC) 3, and a surrogate pair 4 in one step.
        /// </summary>
        private static int GetUTF8Length(string str)
        {
            var length  = 0;
            
            for (var i = 0; i < str.Length; i ++)
            {
                var c = str[i];

                if (c < 0x80)
                {
                    length ++;
                }
                else if (c < 0x800)
                {
                    length += 2;
                }
                else if ((c < 0xD800) || (c >= 0xE000))
                {
                    length += 3;
                }
                else
                {
                    // A surrogate unit starts a pair, so the next unit is skipped and the pair is
                    // counted as one 4-byte sequence.
                    i++;
                    length += 4;                    
                }
            }

            return length;
        }

        /// <summary>
        /// Encodes each UTF-16 unit by hand; 'é' (0xE9) becomes 0xC0 | 3 = C3 and then 0x80 | 0x29
        /// = A9.
        /// </summary>
        private static void WriteStringAsUTF8Bytes(string str, BinaryWriter bw)
        {
            for (var i = 0; i < str.Length; i ++)
            {
                var c = str[i];
                
                if (c < 0x80)
                {
                    bw.Write((byte)c);
                }
                else if (c < 0x800)
                {
                    bw.Write((byte)(0xC0 | (c >> 6)));
                    bw.Write((byte)(0x80 | (c & 0x3F)));
                }
                else if ((c < 0xD800) || (c >= 0xE000))
                {
                    bw.Write((byte)(0xE0 | (c >> 12)));
                    bw.Write((byte)(0x80 | ((c >> 6) & 0x3F)));
                    bw.Write((byte)(0x80 | (c & 0x3F)));
                }
                else
                {
                    i++;
                    // Combines the pair into one code point: 0xD83D and 0xDE00 give 0x10000 +
                    // (0x3D << 10 | 0x200) = 0x1F600, written as F0 9F 98 80.
                    var codePoint = 0x00010000 + (((c & 0x3FF) << 10) | (str[i] & 0x3FF));

                    bw.Write((byte)(0xF0 | (codePoint >> 18)));
                    bw.Write((byte)(0x80 | ((codePoint >> 12) & 0x3f)));
                    bw.Write((byte)(0x80 | ((codePoint >> 6) & 0x3F)));
                    bw.Write((byte)(0x80 | (codePoint & 0x3F)));
                }
            }
        }

		public static void WriteString(BinaryWriter bw, string value)
        {
            // The prefix is the UTF-8 byte count with no terminator after the text; ReadString
            // reads this layout back.
            bw.Write((Int32)GetUTF8Length(value));
            WriteStringAsUTF8Bytes(value, bw);
        }

        public void WriteString(string value)
        {
            // Same layout as the static overload, through this command's Writer.
            Writer.Write((Int32)GetUTF8Length(value));
            WriteStringAsUTF8Bytes(value, Writer);
        }
				
		public static void WriteByteArray(BinaryWriter bw, byte[] value)
		{
			// For bytes the element count equals the byte length, so ReadInt8Array reads this
			// prefix directly.
			bw.Write(value.Length);
			bw.Write(value);
		}

		public void WriteByteArray(byte[] value)
		{
			Writer.Write(value.Length);
			Writer.Write(value);
		}

		public void WriteFieldType(FieldId type)
		{
			// Writes one FieldId as a tag byte; put it before WriteTypedField output so a reader
			// can call ReadFieldType and then ReadField.
			Writer.Write((byte)type);
		}

		public static void WriteShortArray(BinaryWriter bw, short[] values)
		{
			// Array prefixes count bytes, not elements: a short[5] writes 10, and the matching
			// reader divides by the element size.
			bw.Write(values.Length * sizeof(short));

			foreach(var v in values)
				bw.Write(v);
		}

		public void WriteIntArray(int[] values)
		{
			WriteIntArray(Writer, values);
		}

		public static void WriteIntArray(BinaryWriter bw, int[] values)
		{
			bw.Write(values.Length * sizeof(int));

			foreach(var v in values)
				bw.Write(v);
		}

		public static void WriteLongArray(BinaryWriter bw, long[] values)
		{
			bw.Write(values.Length * sizeof(long));

			foreach(var v in values)
				bw.Write(v);
		}

		public static void WriteFloatArray(BinaryWriter bw, float[] values)
		{
			bw.Write(values.Length * sizeof(float));

			foreach(var v in values)
				bw.Write(v);
		}

		public static void WriteDoubleArray(BinaryWriter bw, double[] values)
		{
			bw.Write(values.Length * sizeof(double));

			foreach(var v in values)
				bw.Write(v);
		}	
		
		public void WriteRaw(byte[] bytes, int offset, int length)
		{
            // Appends bytes with no length prefix, so the reader has to learn the length some
            // other way.
            Writer.Write(bytes, offset, length);
		}

		public object ReadField(FieldId id)
		{
			// Reads one untagged value of the given type; the compressed kinds and DynamicFields
			// throw ArgumentOutOfRangeException.
			switch(id)
			{
				case FieldId.Int8:		return ReadInt8();
				case FieldId.Int16:		return ReadInt16();
				case FieldId.Int32:		return ReadInt32();
				case FieldId.Int64:		return ReadInt64();
				case FieldId.Float32:	return ReadFloat32();
				case FieldId.Float64:	return ReadFloat64();
				case FieldId.String:	return ReadString();

				case FieldId.Int8Array:		return ReadInt8Array();
				case FieldId.Int16Array:	return ReadInt16Array();
				case FieldId.Int32Array:	return ReadInt32Array();
				case FieldId.Int64Array:	return ReadInt64Array();
				case FieldId.Float32Array:	return ReadFloat32Array();
				case FieldId.Float64Array:	return ReadFloat64Array();
			}

			throw new ArgumentOutOfRangeException();
		}

		public byte ReadInt8()
		{
			// Each primitive read is little-endian through BinaryReader and throws
			// EndOfStreamException once the payload is used up.
			return Reader.ReadByte();
		}

		public short ReadInt16()
		{
			return Reader.ReadInt16();
		}

		public int ReadInt32()
		{
			return Reader.ReadInt32();
		}

		public long ReadInt64()
		{
			return Reader.ReadInt64();
		}

		public float ReadFloat32()
		{
			return Reader.ReadSingle();
		}

		public double ReadFloat64()
		{
			return Reader.ReadDouble();
		}

		private int EnsureAvailable(int count)
		{
			// Checks a declared byte count against the bytes left before anything is allocated and
			// throws EndOfStreamException if it runs past the end; a count equal to the remainder
			// is accepted.
			if (count > Payload.Length - Payload.Position)
				throw new EndOfStreamException();

			return count;
		}

		public string ReadString()
		{
            // The prefix is a UTF-8 byte count, so a prefix of 0 yields an empty string.
            var count = EnsureAvailable(Reader.ReadInt32());
            return System.Text.Encoding.UTF8.GetString(Reader.ReadBytes(count));
		}

		public byte[] ReadInt8Array()
		{
			var count = EnsureAvailable(Reader.ReadInt32());

			return Reader.ReadBytes(count);
		}

		public short[] ReadInt16Array()
		{
			var count  = EnsureAvailable(Reader.ReadInt32());
			// The prefix is a byte count, so 10 gives five shorts; any bytes beyond a multiple of
			// the element size stay unread.
			var values = new short[count / sizeof(short)];

			for(var i = 0; i < values.Length; ++i)
				values[i] = Reader.ReadInt16();

			return values;
		}

		public int[] ReadInt32Array()
		{
			var count  = EnsureAvailable(Reader.ReadInt32());
			var values = new int[count / sizeof(int)];

			for(var i = 0; i < values.Length; ++i)
				values[i] = Reader.ReadInt32();

			return values;
		}

		public long[] ReadInt64Array()
		{
			var count  = EnsureAvailable(Reader.ReadInt32());
			var values = new long[count / sizeof(long)];

			for(var i = 0; i < values.Length; ++i)
				values[i] = Reader.ReadInt64();

			return values;
		}

		public float[] ReadFloat32Array()
		{
			var count  = EnsureAvailable(Reader.ReadInt32());
			var values = new float[count / sizeof(float)];

			for(var i = 0; i < values.Length; ++i)
				values[i] = Reader.ReadSingle();

			return values;
		}

		public double[] ReadFloat64Array()
		{
			var count  = EnsureAvailable(Reader.ReadInt32());
			var values = new double[count / sizeof(double)];

			for(var i = 0; i < values.Length; ++i)
				values[i] = Reader.ReadDouble();

			return values;
		}

		public FieldId ReadFieldType()
		{
			return (FieldId)Reader.ReadByte();
		}

		public Array ReadVectorFields(FieldId id, int count)
		{
			// Reads count elements of one kind, untagged except under DynamicFields. This check
			// only requires one byte per element, so wider elements can still reach the end and
			// throw inside the loop.
			EnsureAvailable(count);

			switch(id)
			{
				case FieldId.Int8:
				{
					var values = new byte[count];

					for(var i = 0; i < count; ++i)
						values[i] = Reader.ReadByte();

					return values;
				}

				case FieldId.Int16:
				{
					var values = new short[count];

					for(var i = 0; i < count; ++i)
						values[i] = Reader.ReadInt16();

					return values;
				}

				case FieldId.Int32:
				{
					var values = new int[count];

					for(var i = 0; i < count; ++i)
						values[i] = Reader.ReadInt32();

					return values;
				}

				case FieldId.Int64:
				{
					var values = new long[count];

					for(var i = 0; i < count; ++i)
						values[i] = Reader.ReadInt64();

					return values;
				}
	
				case FieldId.Float32:
				{
					var values = new float[count];

					for(var i = 0; i < count; ++i)
						values[i] = Reader.ReadSingle();

					return values;
				}

				case FieldId.Float64:
				{
					var values = new double[count];

					for(var i = 0; i < count; ++i)
						values[i] = Reader.ReadDouble();

					return values;
				}

				case FieldId.String:
				{
					var values = new string[count];

					for(var i = 0; i < count; ++i)
						values[i] = ReadString();

					return values;
				}

				case FieldId.Int8Array:
				{
					var values = new byte[count][];

					for(var i = 0; i < count; ++i)
						values[i] = ReadInt8Array();

					return values;
				}

				case FieldId.Int16Array:
				{
					var values = new short[count][];

					for(var i = 0; i < count; ++i)
						values[i] = ReadInt16Array();

					return values;
				}

				case FieldId.Int32Array:
				{
					var values = new int[count][];

					for(var i = 0; i < count; ++i)
						values[i] = ReadInt32Array();

					return values;
				}

				case FieldId.Int64Array:
				{
					var values = new long[count][];

					for(var i = 0; i < count; ++i)
						values[i] = ReadInt64Array();

					return values;
				}

				case FieldId.Float32Array:
				{
					var values = new float[count][];

					for(var i = 0; i < count; ++i)
						values[i] = ReadFloat32Array();

					return values;
				}

				case FieldId.Float64Array:
				{
					var values = new double[count][];

					for(var i = 0; i < count; ++i)
						values[i] = ReadFloat64Array();

					return values;
				} 
                
                case FieldId.DynamicFields:
                {
                    // Each element carries its own FieldId tag, as WriteDynamicField writes it; a
                    // nested DynamicFields tag throws in ReadField.
                    var values = new object[count];

                    for (var i = 0; i < count; ++i)
                    {
                        var fieldId = ReadFieldType();
                        values[i] = ReadField(fieldId);
                    }

                    return values;
                }                              
			}

			throw new ArgumentOutOfRangeException();
		}

		public Array ReadVectorTimeStampedFields(FieldId id, int count, double[] primaryTimes, double[] secondaryTimes)
		{
			// Same element layout as ReadVectorFields, but each element is followed by two doubles
			// stored into primaryTimes[i] and secondaryTimes[i]. Both arrays need at least count
			// slots, and each element takes its own size plus 16 bytes.
			EnsureAvailable(count);

			switch(id)
			{
				case FieldId.Int8:
				{
					var values = new byte[count];

					for(var i = 0; i < count; ++i)
					{
						values[i] = Reader.ReadByte();
						primaryTimes[i] = Reader.ReadDouble();
                        secondaryTimes[i] = Reader.ReadDouble();
                    }

					return values;
				}

				case FieldId.Int16:
				{
					var values = new short[count];

					for(var i = 0; i < count; ++i)
					{
						values[i] = Reader.ReadInt16();
						primaryTimes[i] = Reader.ReadDouble();
                        secondaryTimes[i] = Reader.ReadDouble();
                    }

					return values;
				}

				case FieldId.Int32:
				{
					var values = new int[count];

					for(var i = 0; i < count; ++i)
					{
						values[i] = Reader.ReadInt32();
						primaryTimes[i] = Reader.ReadDouble();
                        secondaryTimes[i] = Reader.ReadDouble();
                    }

					return values;
				}

				case FieldId.Int64:
				{
					var values = new long[count];

					for(var i = 0; i < count; ++i)
					{
						values[i] = Reader.ReadInt64();
						primaryTimes[i] = Reader.ReadDouble();
                        secondaryTimes[i] = Reader.ReadDouble();
                    }

					return values;
				}
	
				case FieldId.Float32:
				{
					var values = new float[count];

					for(var i = 0; i < count; ++i)
					{
						values[i] = Reader.ReadSingle();
						primaryTimes[i] = Reader.ReadDouble();
                        secondaryTimes[i] = Reader.ReadDouble();
                    }

					return values;
				}

				case FieldId.Float64:
				{
					var values = new double[count];

					for(var i = 0; i < count; ++i)
					{
						values[i] = Reader.ReadDouble();
						primaryTimes[i] = Reader.ReadDouble();
                        secondaryTimes[i] = Reader.ReadDouble();
                    }

					return values;
				}

				case FieldId.String:
				{
					var values = new string[count];

					for(var i = 0; i < count; ++i)
					{
						values[i] = ReadString();
						primaryTimes[i] = Reader.ReadDouble();
                        secondaryTimes[i] = Reader.ReadDouble();
                    }

					return values;
				}

				case FieldId.Int8Array:
				{
					var values = new byte[count][];

					for(var i = 0; i < count; ++i)
					{
						values[i] = ReadInt8Array();
						primaryTimes[i] = Reader.ReadDouble();
						secondaryTimes[i] = Reader.ReadDouble();
					}

					return values;
				}

				case FieldId.Int16Array:
				{
					var values = new short[count][];

					for(var i = 0; i < count; ++i)
					{
						values[i] = ReadInt16Array();
						primaryTimes[i] = Reader.ReadDouble();
						secondaryTimes[i] = Reader.ReadDouble();
					}

					return values;
				}

				case FieldId.Int32Array:
				{
					var values = new int[count][];

					for(var i = 0; i < count; ++i)
					{
						values[i] = ReadInt32Array();
						primaryTimes[i] = Reader.ReadDouble();
						secondaryTimes[i] = Reader.ReadDouble();
					}

					return values;
				}

				case FieldId.Int64Array:
				{
					var values = new long[count][];

					for(var i = 0; i < count; ++i)
					{
						values[i] = ReadInt64Array();
						primaryTimes[i] = Reader.ReadDouble();
						secondaryTimes[i] = Reader.ReadDouble();
					}

					return values;
				}

				case FieldId.Float32Array:
				{
					var values = new float[count][];

					for(var i = 0; i < count; ++i)
					{
						values[i] = ReadFloat32Array();
						primaryTimes[i] = Reader.ReadDouble();
						secondaryTimes[i] = Reader.ReadDouble();
					}

					return values;
				}

				case FieldId.Float64Array:
				{
					var values = new double[count][];

					for(var i = 0; i < count; ++i)
					{
						values[i] = ReadFloat64Array();
						primaryTimes[i] = Reader.ReadDouble();
						secondaryTimes[i] = Reader.ReadDouble();
					}

					return values;
				}               
                
                case FieldId.DynamicFields:
                {
                    // Tagged elements as in ReadVectorFields, each followed by its two time
                    // values.
                    var values = new object[count];

                    for (var i = 0; i < count; ++i)
                    {
                        var fieldId = ReadFieldType();
                        values[i] = ReadField(fieldId);
                        primaryTimes[i] = Reader.ReadDouble();
                        secondaryTimes[i] = Reader.ReadDouble();
                    }

                    return values;
                } 
			}

			throw new ArgumentOutOfRangeException();
		}
	}
}
