/*
 * Callback delegates that take a result message; one of them answers with a message.
 */
namespace TeltaRex.Gateway
{
  internal delegate void ExecuteCallbackHandler(IResultMessage message);

  internal delegate IMessage ExecuteCallbackWithResultHandler(IResultMessage message);
}
