/*
 * Contract for getting a handler for a reflected event on an object id, plus handler delegates
 * with and without a result.
 */
using System;

namespace TeltaRex.Engine.Events
{
  public interface IEventHandlerFactory
  {
      object GetEventHandler(System.Reflection.EventInfo Info, string sourceObjectId);
  }

  public delegate void CommonEventHandlerDlgt(Type EventType, string sourceObjectId, object[] args);
  public delegate object CommonEventWithResultHandlerDlgt(Type EventType, string sourceObjectId, object[] args);

}
