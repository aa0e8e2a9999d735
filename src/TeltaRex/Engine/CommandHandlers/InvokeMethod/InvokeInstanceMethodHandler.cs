/*
 * Resolves an instance call in two steps. It finds the object by its string id in the context,
 * then finds a public method whose parameter types match the argument types. The method is looked
 * up on the object's runtime type, or on one of the interfaces that type implements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TeltaRex.Engine.Infrastructure;

namespace TeltaRex.Engine.CommandHandlers.InvokeMethod
{
  /// <summary>
  /// Invokes a public instance method of an object of the context; with an explicit interface,
  /// the method that the object implements for that interface.
  /// </summary>
  internal class InvokeInstanceMethodHandler : InvokeMethodHandler
  {
    protected override MethodInfo LoadMethodInfo(string methodName, string explicitInterface, bool explicitInterfaceSpecified, object id, object[] parameters, List<Type> parametersTypes, object[] genericParameters, ClrContext context)
    {
      // The runtime type is used, so methods of the object's actual class are found; an unknown id
      // throws inside LoadTargetObject.
      var type = LoadTargetObject(id, context).GetType();
      if (explicitInterfaceSpecified)
      {
        // The name is the interface's full name as ParametersBuilder took it; a null name is
        // replaced by the empty string.
        type = type.GetInterface(explicitInterface ?? "");
        if (type == null)
        {
          throw new Exception($"Interface '{explicitInterface}' is not implemented by object '{id}'.");
        }
      }
      // Matching uses the runtime argument types from ParametersBuilder: object for a null
      // argument, and a by-ref type for a by-ref one.
      var mi = type.GetMethod(methodName, parametersTypes.ToArray());
      if (mi == null)
      {
        throw new Exception($"Method '{methodName}({string.Join(", ", parametersTypes.Select(t => t.Name).ToArray())})' on class '{type.Name}' was not found.");
      }
      return mi;
    }

    protected override object LoadTargetObject(object id, ClrContext context)
    {
      var oid = (string)id;
      if (!context.ObjectsContainsKey(oid))
      {
        throw new Exception("Object reference not found: " + oid);
      }
      return context.GetObject(oid);
    }
  }
}
