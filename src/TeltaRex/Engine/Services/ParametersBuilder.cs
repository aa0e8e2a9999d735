using System;
using System.Collections.Generic;
using TeltaRex.Engine.Entities;

namespace TeltaRex.Engine.Services
{
  /// <summary>
  /// Turns a command's parameters, from a start index on, into the arguments of a method call.
  /// </summary>
  internal static class ParametersBuilder
  {
    public static void BuildParameters(List<object> objParameters, object[] parameters, int startIndex)
    {
      string explicitInterface;
      BuildParameters(objParameters, new List<Type>(), parameters, startIndex, out explicitInterface);
    }

    /// <summary>
    /// Also gives each argument's type: a by-ref argument's is a by-ref type, a null's is object.
    /// An interface Type after the last argument names the interface whose explicit
    /// implementation is called; it is no argument.
    /// </summary>
    public static void BuildParameters(List<object> objParameters, List<Type> parametersTypes, object[] parameters, int startIndex, out string explicitInterface)
    {
      explicitInterface = null;
      for (var i = startIndex; i < parameters.Length; i++)
      {
        var parameter = parameters[i];
        var asType = parameter as Type;
        if (i == parameters.Length - 1 && asType != null && asType.IsInterface)
        {
          explicitInterface = asType.FullName;
          break;
        }
        var byRef = parameter as ByRefArgument;
        var value = byRef != null ? byRef.Value : parameter;
        var type = value != null ? value.GetType() : typeof(object);
        objParameters.Add(value);
        parametersTypes.Add(byRef != null ? type.MakeByRefType() : type);
      }
    }
  }
}
