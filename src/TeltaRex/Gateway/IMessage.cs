namespace TeltaRex.Gateway {
  using Message = System.Object;

  /// <summary>
  /// The message type fits in one byte. Parameters and GenericParameters are untyped.
  /// </summary>
  internal interface IMessage
  {
    byte MessageTypeId { get; }
    Message[] Parameters { get; set; }
    Message[] GenericParameters { get; set; }
  }
}
