namespace TeltaRex.Internal.Gateway.Enums
{
  /// <summary>
  /// The only member, and the one Ralvevex always uses.
  /// </summary>
  public enum ConnectionType
  {
    JNI
  }
}
