/*
 * Runs an invoke-method command. The parameters from index 2 on become arguments, the subclass
 * supplies the MethodInfo and the target, and reflection calls the method. The result, any by-ref
 * outputs and, with cache, a cached-action id go into the reply. HandleCommand always passes false
 * for the explicit interface flag, so only a subclass calling InvokeMethod with true has a
 * trailing interface Type honoured.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TeltaRex.Engine.CachedActions;
using TeltaRex.Engine.Entities;
using TeltaRex.Engine.Infrastructure;
using TeltaRex.Engine.Services;
using TeltaRex.Gateway;

namespace TeltaRex.Engine.CommandHandlers.InvokeMethod
{
  /// <summary>
  /// Invokes a method named by a command of the form [id, methodName, arguments...]. Subclasses
  /// find the method and the object it runs on.
  /// </summary>
  internal abstract class InvokeMethodHandler : ICommandHandler
  {
    public IResultMessage HandleCommand(IMessage message, ClrContext context, bool cache)
    {
      return InvokeMethod(message.Parameters, message.GenericParameters, context, false, cache);
    }

    protected abstract MethodInfo LoadMethodInfo(string methodName, string explicitInterface, bool explicitInterfaceSpecified, object id, object[] parameters, List<Type> parametersTypes, object[] genericParameters, ClrContext context);

    protected abstract object LoadTargetObject(object id, ClrContext context);

    /// <summary>
    /// By-ref results come back as CachedInvokeMethodAction gives them. With cache, the method is
    /// kept in the context as a CachedInvokeMethodAction whose id the reply carries.
    /// </summary>
    protected IResultMessage InvokeMethod(object[] parameters, object[] genericParameters, ClrContext context, bool explicitInterfaceSpecified, bool cache)
    {
      var objParameters = new List<object>();
      var parametersTypes = new List<Type>();
      string explicitInterface;
      ParametersBuilder.BuildParameters(objParameters, parametersTypes, parameters, 2, out explicitInterface);
      var arguments = objParameters.ToArray();
      var mi = LoadMethodInfo((string)parameters[1], explicitInterface, explicitInterfaceSpecified, parameters[0], arguments, parametersTypes, genericParameters, context);
      // MethodInfo.Invoke writes each by-ref output back into arguments, which is why that same
      // array is read below.
      var result = mi.Invoke(LoadTargetObject(parameters[0], context), arguments);
      if (context.Debug)
      {
        Console.Out.WriteLine("Invoked method {0} which returned: {1}", mi.Name, result);
      }

      // Example: parameters [id, "m", 5, A, B], with A a local object reference and B a plain
      // by-ref argument, give byRefCount 2. A's output replaces the context object under
      // A.ObjectId and leaves byRefValues[0] null; B's output goes to byRefValues[1]. index
      // advances for both, so each slot keeps its by-ref position.
      var byRefCount = parameters.Count(p => p is ByRefArgument);
      IResultMessage message;
      if (byRefCount > 0)
      {
        var byRefValues = new object[byRefCount];
        var index = 0;
        for (var i = 2; i < parameters.Length; i++)
        {
          var byRef = parameters[i] as ByRefArgument;
          if (byRef != null)
          {
            if (byRef.LocalObjectReference)
            {
              // i - 2 maps a command index to an argument index, since arguments start at command
              // index 2.
              context.ReplaceObject(byRef.ObjectId, arguments[i - 2]);
            }
            else
            {
              byRefValues[index] = arguments[i - 2];
            }
            index++;
          }
        }
        message = ResultToMessageConverter.ConvertResultToMessage(result, byRefValues, context);
      }
      else
      {
        message = ResultToMessageConverter.ConvertResultToMessage(result, context);
      }
      if (cache)
      {
        // The id comes from the same context counter as object and type ids.
        message.CachedActionId = context.AddCachedAction(new CachedInvokeMethodAction(mi, byRefCount));
      }
      return message;
    }
  }
}
