/*
 * A message is a type id byte plus parameters and generic parameters.
 */
namespace TeltaRex.Gateway {
  internal interface IMessage
  {
    byte MessageTypeId { get; }
    object[] Parameters { get; set; }
    object[] GenericParameters { get; set; }
  }
}
