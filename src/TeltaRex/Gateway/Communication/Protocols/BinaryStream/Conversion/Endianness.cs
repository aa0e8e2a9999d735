/*
 * Names the two byte orders: least significant byte first, or most significant byte first.
 */
namespace TeltaRex.Gateway.Communication.Protocols.BinaryStream.Conversion
{
  public enum Endianness
  {
    LittleEndian,
    BigEndian
  }
}
