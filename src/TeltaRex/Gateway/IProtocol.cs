/*
 * Contract for a protocol over an IConnection that exchanges IMessage and IResultMessage values,
 * runs commands and callbacks, and raises events for incoming commands and wired lookups. Those
 * lookup handlers take string ids rather than the byte arrays that IConnection's handlers use.
 */
namespace TeltaRex.Gateway
{
  internal delegate IResultMessage GetFieldValueWiredProtocolHandler(string fieldName, string destObjOid);

  internal delegate IResultMessage GetValueByIndexWiredProtocolHandler(string destObjOid, object index);

  internal delegate IResultMessage ProtocolMessageArrivedHandler(IMessage message);

  internal interface IProtocol
  {
    IConnection Connection { get; }
    IMessage ExecuteCommand(IMessage command, bool detachThread = false);

    void ExecuteCallBack(IResultMessage command);
    IMessage ExecuteCallBackWithResult(IResultMessage command);

    event ProtocolMessageArrivedHandler CommandToProcess;

    event GetValueByIndexWiredProtocolHandler GetValueByIndexWiredProcess;

    event GetFieldValueWiredProtocolHandler GetFieldValueWiredProcess;
  }
}
