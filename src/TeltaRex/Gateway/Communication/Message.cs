using System;

namespace TeltaRex.Gateway.Communication
{
  /// <summary>
  /// A command or a reply: its type number and its parameters. Replies of the engine also carry
  /// by-ref values and a cached action id.
  /// </summary>
  internal class Message : IResultMessage
  {
    public Message(MessageAction action, params object[] parameters) : this((byte)action, parameters)
    {
    }

    public Message(byte messageTypeId, params object[] parameters)
    {
      MessageTypeId = messageTypeId;
      Parameters = parameters;
    }

    public byte MessageTypeId { get; private set; }
    public object[] Parameters { get; set; }
    public object[] GenericParameters { get; set; }
    public object[] ByRefValues { get; set; }
    public int? CachedActionId { get; set; }

    public void SetByRefValues(Object[] byRefValues)
    {
      ByRefValues = byRefValues;
    }
  }
}
