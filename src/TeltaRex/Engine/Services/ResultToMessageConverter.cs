using System;
using System.Linq;
using TeltaRex.Engine.Enums;
using TeltaRex.Engine.Infrastructure;
using TeltaRex.Gateway;
using TeltaRex.Gateway.Communication;

namespace TeltaRex.Engine.Services
{
  /// <summary>
  /// Turns a method's result into a reply: plain values as value, arrays as array, and any other
  /// object as instanceReference, kept in the context under a new id.
  /// </summary>
  internal static class ResultToMessageConverter
  {
    public static IResultMessage ConvertResultToMessage(object result, ClrContext context)
    {
      if (result == null || result.GetType().IsPrimitive || result is string || result is decimal)
      {
        return new Message((byte)Commands.value, result);
      }
      var array = result as Array;
      if (array != null)
      {
        return new Message((byte)Commands.array, array.Cast<object>().ToArray());
      }
      return new Message((byte)Commands.instanceReference, context.AddObject(result));
    }

    public static IResultMessage ConvertResultToMessage(object result, object[] byRefResult, ClrContext context)
    {
      var message = ConvertResultToMessage(result, context);
      message.SetByRefValues(byRefResult);
      return message;
    }
  }
}
