/*
 * Contracts for handling a message in a CLR context with a caching flag, and for running a cached
 * action on an object id with parameters.
 */
using System.Collections.Concurrent;
using TeltaRex.Engine.Enums;
using TeltaRex.Gateway;
using TeltaRex.Gateway.Communication.Protocols.BinaryStream.Conversion;

namespace TeltaRex.Engine.Infrastructure
{
  internal interface ICommandHandler
  {
    IResultMessage HandleCommand(IMessage message, ClrContext context, bool cache);
  }

  internal interface ICachedAction
  {
    object Execute(string oid, object[] parameters, ClrContext context);

  }
}
