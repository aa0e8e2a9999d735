/*
 * Handles a message by passing its parameters and generic parameters to the inherited
 * InvokeMethod, using the flag pair true, false.
 */
using TeltaRex.Engine.Infrastructure;
using TeltaRex.Engine.Services;

using TeltaRex.Gateway;

namespace TeltaRex.Internal.Engine.CommandHandlers.InvokeMethod
{
    class InvokeExplicitInterfaceInstanceMethodHandler : TeltaRex.Engine.CommandHandlers.InvokeMethod.InvokeInstanceMethodHandler
    {

        public IResultMessage HandleCommand(IMessage message, ClrContext context)
        {
            return this.InvokeMethod(message.Parameters, message.GenericParameters, context, true, false);
        }

    }
}
