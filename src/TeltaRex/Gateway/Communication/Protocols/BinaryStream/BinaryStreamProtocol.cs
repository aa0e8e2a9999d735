/*
 * Connects the gateway's messages to a byte-level connection. Outgoing commands and callbacks are
 * encoded, sent through Connection, and the answer is decoded. Requests arriving on the
 * connection's three events are decoded, handed to this class's own events, and their results
 * encoded back. The gateway given to the constructor is stored so that decoded references and
 * enums can act on Java objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PrisaRel.Api;
using TeltaRex.Api;
using TeltaRex.Engine.Enums;
using TeltaRex.Gateway.Communication.Protocols.BinaryStream.Conversion;
using TeltaRex.Internal;
using TeltaRex.Internal.Engine.Enums;

namespace TeltaRex.Gateway.Communication.Protocols.BinaryStream
{
  /// <summary>
  /// Turns a message into bytes and back: its MessageTypeId, then each parameter as its KnownTypes
  /// tag and its value, numbers in big-endian order. References in replies become JObject, and a
  /// created enum a JEnum, through the gateway it was given. An exception reply is thrown.
  /// </summary>
  internal class BinaryStreamProtocol : IProtocol
  {
    private readonly Endianness _endianness = Endianness.BigEndian;
    private readonly IGateway _gateway;

    public BinaryStreamProtocol(IConnection connection, ProtocolMessageArrivedHandler commandProcessor, IGateway gateway)
    {
      Connection = connection;
      _gateway = gateway;
      if (commandProcessor != null)
      {
        CommandToProcess += commandProcessor;
      }
      // A handler must be on CommandToProcess before the first incoming command, since this lambda
      // calls it directly.
      connection.MessageArrived += command => Encode(CommandToProcess(Decode((byte[])command)));
      connection.GetValueByIndexWiredEvent += (oid, index) =>
      {
        // The index arrives as one tagged value with no leading type id, so reading starts at 0;
        // the oid is plain UTF-8.
        var position = 0;
        return Encode(GetValueByIndexWiredProcess(Encoding.UTF8.GetString(oid), ReadValue(index, ref position)));
      };
      connection.GetFieldValueWiredEvent += (fieldName, oid) =>
        Encode(GetFieldValueWiredProcess(Encoding.UTF8.GetString(fieldName), Encoding.UTF8.GetString(oid)));
    }

    public IConnection Connection { get; private set; }

    public event ProtocolMessageArrivedHandler CommandToProcess;
    public event GetValueByIndexWiredProtocolHandler GetValueByIndexWiredProcess;
    public event GetFieldValueWiredProtocolHandler GetFieldValueWiredProcess;

    public IMessage ExecuteCommand(IMessage command, bool detachThread = false)
    {
      // detachThread is passed on so the connection can detach the calling thread after the call.
      return Decode((byte[])Connection.ExecuteCommand(Encode(command), detachThread));
    }

    public void ExecuteCallBack(IResultMessage command)
    {
      Connection.ExecuteCallBack(Encode(command));
    }

    public IMessage ExecuteCallBackWithResult(IResultMessage command)
    {
      return Decode((byte[])Connection.ExecuteCallBackWithResult(Encode(command)));
    }

    internal byte[] Encode(IMessage message)
    {
      var stream = new MemoryStream();
      // A message with no parameters encodes to this single byte.
      stream.WriteByte(message.MessageTypeId);
      foreach (var value in message.Parameters)
      {
        WriteValue(stream, value);
      }
      return stream.ToArray();
    }

    internal IMessage Decode(byte[] bytes)
    {
      var parameters = new List<object>();
      // Starts at 1, past the type id, and reads tagged values until the bytes run out.
      var position = 1;
      while (position < bytes.Length)
      {
        parameters.Add(ReadValue(bytes, ref position));
      }
      if (bytes[0] == (byte)Commands.exception)
      {
        // The first two values of an exception reply form the text, which is thrown here instead
        // of returned.
        throw new RalvevexException("{0}: {1}", parameters[0], parameters[1]);
      }
      if (bytes[0] == (byte)Commands.createEnum)
      {
        // [enum type name, constant name, object id]
        return new Message(bytes[0], new JEnum((string)parameters[0], (string)parameters[1], _gateway, (string)parameters[2]));
      }
      return new Message(bytes[0], parameters.ToArray());
    }

    private void WriteValue(Stream stream, object value)
    {
      if (value == null)
      {
        stream.WriteByte((byte)KnownTypes.nullReference);
        return;
      }
      if (value is JObject)
      {
        // A Java object travels as its object id.
        stream.WriteByte((byte)KnownTypes.referenceParameter);
        // Only the oid is sent, as a length-prefixed UTF-8 string.
        WriteString(stream, ((JObject)value).GetOid());
        return;
      }
      // Any type not listed, such as decimal, uint or an array, reaches the default case.
      switch (Type.GetTypeCode(value.GetType()))
      {
        case TypeCode.Int32: Write(stream, KnownTypes.systemInt32, BitConverter.GetBytes((int)value)); break;
        case TypeCode.Int64: Write(stream, KnownTypes.systemInt64, BitConverter.GetBytes((long)value)); break;
        case TypeCode.Int16: Write(stream, KnownTypes.systemInt16, BitConverter.GetBytes((short)value)); break;
        case TypeCode.Double: Write(stream, KnownTypes.systemDouble, BitConverter.GetBytes((double)value)); break;
        case TypeCode.Single: Write(stream, KnownTypes.systemSingle, BitConverter.GetBytes((float)value)); break;
        // BitConverter gives one byte for a bool and two for a char, matching the one and two
        // bytes ReadValue takes.
        case TypeCode.Boolean: Write(stream, KnownTypes.systemBoolean, BitConverter.GetBytes((bool)value)); break;
        case TypeCode.Char: Write(stream, KnownTypes.systemChar, BitConverter.GetBytes((char)value)); break;
        case TypeCode.Byte: Write(stream, KnownTypes.systemByte, new[] { (byte)value }); break;
        // The sbyte's bit pattern is sent as one byte, so -1 goes out as 255.
        case TypeCode.SByte: Write(stream, KnownTypes.systemSbyte, new[] { (byte)(sbyte)value }); break;
        case TypeCode.String:
          stream.WriteByte((byte)KnownTypes.systemString);
          WriteString(stream, (string)value);
          break;
        default:
          throw new RalvevexException("Values of type '{0}' can't be sent to Java.", value.GetType());
      }
    }

    private void Write(Stream stream, KnownTypes tag, byte[] value)
    {
      stream.WriteByte((byte)tag);
      // Ordered reverses the array in place when needed, so value.Length still gives the count.
      stream.Write(Ordered(value), 0, value.Length);
    }

    private void WriteString(Stream stream, string value)
    {
      var utf8 = Encoding.UTF8.GetBytes(value);
      // Example: "hi" is written as a 4-byte length of 2, followed by its 2 UTF-8 bytes.
      stream.Write(Ordered(BitConverter.GetBytes(utf8.Length)), 0, 4);
      stream.Write(utf8, 0, utf8.Length);
    }

    private object ReadValue(byte[] bytes, ref int position)
    {
      // The tag byte is consumed first; each case then moves position past its own value.
      var tag = (KnownTypes)bytes[position++];
      switch (tag)
      {
        case KnownTypes.nullReference: return null;
        case KnownTypes.referenceParameter: return new JObject(_gateway, ReadString(bytes, ref position));
        case KnownTypes.systemInt32: return BitConverter.ToInt32(Take(bytes, ref position, 4), 0);
        case KnownTypes.systemInt64: return BitConverter.ToInt64(Take(bytes, ref position, 8), 0);
        case KnownTypes.systemInt16: return BitConverter.ToInt16(Take(bytes, ref position, 2), 0);
        case KnownTypes.systemDouble: return BitConverter.ToDouble(Take(bytes, ref position, 8), 0);
        case KnownTypes.systemSingle: return BitConverter.ToSingle(Take(bytes, ref position, 4), 0);
        // Any nonzero byte reads as true.
        case KnownTypes.systemBoolean: return bytes[position++] != 0;
        case KnownTypes.systemChar: return BitConverter.ToChar(Take(bytes, ref position, 2), 0);
        case KnownTypes.systemByte: return bytes[position++];
        // Cast back from byte, so 255 reads as -1.
        case KnownTypes.systemSbyte: return (sbyte)bytes[position++];
        case KnownTypes.systemString: return ReadString(bytes, ref position);
        default: throw new RalvevexException("Unknown value tag {0}.", (byte)tag);
      }
    }

    private string ReadString(byte[] bytes, ref int position)
    {
      var length = BitConverter.ToInt32(Take(bytes, ref position, 4), 0);
      // The length counts UTF-8 bytes, not characters.
      var value = Encoding.UTF8.GetString(bytes, position, length);
      position += length;
      return value;
    }

    private byte[] Take(byte[] bytes, ref int position, int count)
    {
      var value = new byte[count];
      // A copy is taken so Ordered can reverse it without changing bytes.
      Array.Copy(bytes, position, value, 0, count);
      position += count;
      return Ordered(value);
    }

    /// <summary>
    /// BitConverter uses the machine's order; the wire uses _endianness.
    /// </summary>
    private byte[] Ordered(byte[] value)
    {
      // Reverses when the machine is little-endian and the wire big-endian, or the other way
      // round. For example, int 1 comes from BitConverter on a little-endian machine as 01 00 00
      // 00 and goes out as 00 00 00 01.
      if (BitConverter.IsLittleEndian == (_endianness == Endianness.BigEndian))
      {
        Array.Reverse(value);
      }
      return value;
    }
  }
}
