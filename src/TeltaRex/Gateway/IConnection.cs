/*
 * Contract for a connection that runs commands and callbacks, can be closed, and reports whether
 * the JVM is running. It raises events for arriving messages and for wired lookups of a field
 * value or an indexed value, with those exchanged as byte arrays.
 */
using System;

namespace TeltaRex.Gateway
{
  internal delegate object MessageArrivedHandler(object message);

  internal delegate byte[] GetValueByIndexWiredHandler(byte[] destObjOid, byte[] index);

  internal delegate byte[] GetFieldValueWiredHandler(byte[] fieldName, byte[] destObjOid);

  internal interface IConnection
  {
    object ProcessCommand(object command);
    /// <summary>
    /// The object id comes first here but second in GetFieldValueWired, matching the two handler
    /// delegates above.
    /// </summary>
    byte[] GetValueByIndexWired(byte[] destObjOid, byte[] index);
    byte[] GetFieldValueWired(byte[] fieldName, byte[] destObjOid);
    object ExecuteCommand(object command, bool detachThread = false);
    void ExecuteCallBack(Object command);
    object ExecuteCallBackWithResult(Object command);
    void Close();
    bool IsJVMRunning();

    void DetachCurrentThread();

    event MessageArrivedHandler MessageArrived;

    event GetValueByIndexWiredHandler GetValueByIndexWiredEvent;

    event GetFieldValueWiredHandler GetFieldValueWiredEvent;
  }
}
