/*
 * Byte-sized tags, numbered 1 to 20, naming Java wrapper types, a null reference, a reference
 * parameter, .NET primitives, decimal, string and a Java SQL timestamp.
 */
namespace TeltaRex.Internal.Engine.Enums {
  internal enum KnownTypes : byte {
    javalangInteger = 1,
    javalangShort = 2,
    javalangLong = 3,
    nullReference = 4,
    referenceParameter = 5,
    systemInt32 = 6,
    systemBoolean = 7,
    systemByte = 8,
    systemChar = 9,
    systemDouble = 10,
    systemSingle = 11,
    systemInt64 = 12,
    systemSbyte = 13,
    systemDecimal = 14,
    systemInt16 = 15,
    systemUInt32 = 16,
    systemUInt64 = 17,
    systemUint16 = 18,
    systemString = 19,
    javasqlTimestamp = 20,
  }
}
